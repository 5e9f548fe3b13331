/*
 * Shared base for mailbox messages: keeps the row that displays the message, while subclasses
 * supply Read and SetHeader.
 */
namespace WelroLor.MessageBox
{
    public abstract class BaseMessageBoxMessage : IMessageBoxMessage
    {
        abstract public void Read();

        abstract public void SetHeader();

        public GuildPlayerMailboxListItem Owner
        {
            get;
            set;
        }
    }
}
