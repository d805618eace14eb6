/// <summary>
/// Message that has an ID, shows and hides itself, and holds its displaying queue.
/// </summary>
public interface IQueueableMessage
{
	string ID { get; }

	IQueueableMessageDisplayer Queue { get; set; }

	void Show();

	void Hide();
}
