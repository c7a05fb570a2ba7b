using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// One field of a form: name, value, checked state and the element it was read from.
    /// </summary>
    public class TextField
    {
        public TextField(string name, string value, TextFieldType type = TextFieldType.Other)
        {
            FieldName = name;
            FieldValue = value;
            Type = type;
        }

        internal TextField(HtmlElement element, string value)
            : this(element.GetAttributeString("name", null), value)
        {
            Ele = element;
            string inputType = element.GetAttributeString("type", string.Empty).ToLowerInvariant();
            if (inputType == "radio")
                Type = TextFieldType.Radio;
            else if (inputType == "checkbox")
                Type = TextFieldType.CheckBox;
            Checked = element.GetAttributeString("checked", null) != null;
        }

        public string FieldName { get; private set; }

        public string FieldValue { get; set; }

        public bool Checked { get; set; }

        public TextFieldType Type { get; private set; }

        /// <summary>The element the field was read from, or null for an added field.</summary>
        public HtmlElement Ele { get; private set; }

        /// <summary>A radio or checkbox goes with the form only when it is checked.</summary>
        public bool IsPosted
        {
            get { return !string.IsNullOrEmpty(FieldName) && (Type == TextFieldType.Other || Checked); }
        }
    }
}
