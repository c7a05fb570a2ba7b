namespace HouseClient
{
    /// <summary>
    /// The kind of a form field: a radio or checkbox is posted only when checked.
    /// </summary>
    public enum TextFieldType
    {
        Other,
        Radio,
        CheckBox
    }
}
