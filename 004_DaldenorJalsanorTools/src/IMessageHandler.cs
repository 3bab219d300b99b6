namespace Daldenor.Jalsanor.Tools
{
    /// <summary>
    /// Receives the messages of one type sent through TotalCommunicator.
    /// </summary>
    public interface IMessageHandler<TMessage>
    {
        void HandleMessage(TMessage message);
    }
}
