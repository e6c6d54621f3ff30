/// <summary>
/// Pairs an icon template id with the file name CItemManager reads for it from icon_list.
/// </summary>
public class CIconTemplate
{
    public int m_icon_template_id;
    public string m_icon_template_name;

    public CIconTemplate(int icon_template_id, string icon_template_name)
    {
        m_icon_template_id = icon_template_id;
        m_icon_template_name = icon_template_name;
    }
}
