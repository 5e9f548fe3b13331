namespace WelroLor.MessageBox
{
    /// <summary>
    /// A mailbox entry shown by a GuildPlayerMailboxListItem: the item sets itself as Owner, then
    /// asks the message to fill its header, and to read itself when the row is opened.
    /// </summary>
    public interface IMessageBoxMessage
    {
        GuildPlayerMailboxListItem Owner { get; set; }

        void Read();

        void SetHeader();
    }
}
