namespace _calnoTo.Xml
{
    /// <summary>
    /// Folder nodes hold other nodes; Value nodes hold a setting.
    /// </summary>
    public enum enumXmlNodeType
    {
        Folder = 0,
        Value  = 1
    }
}
