namespace Daldenor.Jalsanor.Tools
{
    /// <summary>
    /// A message that TotalCommunicator.SendMessageOnCondition sends only while ConditionToSend is true.
    /// </summary>
    public interface IConditionalMessage
    {
        bool ConditionToSend { get; }
    }
}
