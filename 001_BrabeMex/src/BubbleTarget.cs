// Bubbles can target all, others, or master client.
public enum BubbleTarget
{
    /// <summary>
    /// ALL is 0 and therefore the value of an unset field.
    /// </summary>
    ALL,
    OTHERS,
    MASTER,
}
