// Data for an item added to a ListMenu at runtime
public class ListMenuItemData
{
    public string m_text;
    public string m_message;
    public string m_description;
}
