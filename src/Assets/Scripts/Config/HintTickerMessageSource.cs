/*
 * Cycles through hints: hints with no lake plus those of the given lake, sorted by SortOrder,
 * starting at NextIndex and returning the first one valid for the save game. With 4 hints,
 * NextIndex 3 and hint 3 invalid, hint 0 is returned and NextIndex becomes 1. No hints, or none
 * valid, gives null and leaves NextIndex unchanged. The list is rebuilt on each call, so NextIndex
 * counts positions in the current list.
 */
using System.Linq;

public class HintTickerMessageSource : ITickerMessageSource {
    private readonly Lake Lake;
    private int NextIndex;

    public HintTickerMessageSource(Lake lake = null) {
        Lake = lake;
    }

    public ITickerMessage NextMessage(SaveGame saveGame) {
        var hints = TackleBox.Instance.Hints
            .Where(h => h.LakeID == null || (Lake != null && h.LakeID == Lake.ID))
            .OrderBy(h => h.SortOrder)
            .ToList();
        for (int i = 0; i < hints.Count; i++) {
            var message = hints[(NextIndex + i) % hints.Count].CreateMessage();
            if (message.IsValid(saveGame)) {
                NextIndex = (NextIndex + i + 1) % hints.Count;
                return message;
            }
        }
        return null;
    }
}
