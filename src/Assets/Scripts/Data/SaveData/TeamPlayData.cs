/*
 * Tracks the player's tournament participation in save data as a map from tournament ID to counts
 * of entries, score submissions and a paid flag. PayEntryFee creates or marks an entry as paid,
 * StartTournamentGame uses up that payment by adding an entry and clearing the flag,
 * ScoreSubmitted counts only for tournaments already in the map, and FinishTournament drops the
 * record. Queries return false or zero for unknown IDs instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using UnityEngine;

[Serializable]
public class TeamPlayData : ReflectionSerializable
{
    public ulong PlayerID;
    public TournamentNotificationKey NotificationKey;
    
    [Optional, TrivialValue(true)]
    public bool ShareAvatar = true;
    
    private Dictionary<long, TournamentEntry> TournamentEntryInfo = new Dictionary<long, TournamentEntry>();
    
    [Serializable]
    private class TournamentEntry
    {
        public int Entries;
        public int Submissions;
        public bool Paid;
        
        public override bool Equals(object obj)
        {
            return (obj is TournamentEntry) && Equals((TournamentEntry)obj);
        }
        
        public bool Equals(TournamentEntry other)
        {
            return other != null &&
                Entries == other.Entries &&
                Submissions == other.Submissions &&
                Paid == other.Paid;
        }
        
        public override int GetHashCode()
        {
            // Shifts place the fields in different bit ranges; e.g. Entries=1, Submissions=2,
            // Paid=true gives 65536 ^ 512 ^ 1 = 66049.
            return Entries << 16 ^ Submissions << 8 ^ Paid.GetHashCode();
        }
        
        public override string ToString()
        {
            return string.Format("[TournamentEntry: Entries={0}, Submissions={1}, Paid={2}]",
                Entries, Submissions, Paid);
        }
    }
    
    [PlistIgnore, DoNotSerialize]
    public IEnumerable<long> Tournaments
    {
        get { return TournamentEntryInfo.Keys; }
    }
    
    [PlistIgnore, DoNotSerialize]
    public int ActiveTournamentCount
    {
        get { return TournamentEntryInfo.Count; }
    }
    
    public bool IsInTournament(long tournamentID)
    {
        return TournamentEntryInfo.ContainsKey(tournamentID);
    }
    
    public bool PaidForTournament(long tournamentID)
    {
        return IsInTournament(tournamentID) && TournamentEntryInfo[tournamentID].Paid;
    }
    
    public int GetNumberOfEntriesInTournament(long tournamentID)
    {
        return IsInTournament(tournamentID) ? TournamentEntryInfo[tournamentID].Entries : 0;
    }
    
    public void PayEntryFee(long tournamentID)
    {
        // A second payment before a game is started does nothing, so one payment pays for one
        // game.
        if (PaidForTournament(tournamentID))
        {
            return;
        }
        
        TournamentEntry entry;
        if (!TournamentEntryInfo.TryGetValue(tournamentID, out entry))
        {
            // Paying for an unknown ID also enrolls the player in that tournament.
            TournamentEntryInfo[tournamentID] = entry = new TournamentEntry();
        }
        entry.Paid = true;
    }
    
    public int GetScoreSubmissions(long tournamentID)
    {
        return IsInTournament(tournamentID) ? TournamentEntryInfo[tournamentID].Submissions : 0;
    }
    
    public void ScoreSubmitted(long tournamentID)
    {
        // Submissions for tournaments not in the map are dropped and create no entry.
        if (!IsInTournament(tournamentID))
        {
            return;
        }
        ++TournamentEntryInfo[tournamentID].Submissions;
    }
    
    public void StartTournamentGame(long tournamentID)
    {
        if (!PaidForTournament(tournamentID))
        {
            return;
        }
        TournamentEntry entry = TournamentEntryInfo[tournamentID];
        ++entry.Entries;
        // Clearing Paid means each further game needs another PayEntryFee; e.g. pay, start, start
        // leaves Entries at 1.
        entry.Paid = false;
    }
    
    public bool FinishTournament(long tournamentID)
    {
        // Returns false if the ID was not present.
        return TournamentEntryInfo.Remove(tournamentID);
    }
    
    public override bool HasNontrivialData()
    {
        // Only entries with games started or an unspent payment count here; submission counts
        // alone do not.
        return NotificationKey != default(TournamentNotificationKey) ||
            TournamentEntryInfo.Values.Any(e => e.Entries > 0 || e.Paid) ||
            PlayerID != 0;
    }
}
