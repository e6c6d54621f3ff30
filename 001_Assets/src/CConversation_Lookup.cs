/// <summary>
/// Holds a conversation id, a file name and a kind (unknown, static or dynamic), all set together
/// by the constructor.
/// </summary>
public class CConversation_Lookup
{
    public enum ConversationType
    {
 	    UNKNOWN,
        Static,
        Dynamic
    }

    public int m_conversation_id;
    public string m_Filename;

    public CConversation_Lookup(int conversation_id, string filename, ConversationType type)
    {
        m_conversation_id = conversation_id;
        m_Filename = filename;
        ConvType = type;
    }

    public ConversationType ConvType { get; set; }
}
