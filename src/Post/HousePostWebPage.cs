using System;
using System.Collections.Generic;
using System.Linq;
using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// A parsed form: its element and the ordered, editable fields that PostHelper posts.
    /// </summary>
    public class HousePostWebPage
    {
        private static readonly string[] UnpostedInputs = { "button", "reset", "image", "file" };

        public HousePostWebPage()
        {
            Fields = new List<TextField>();
        }

        /// <summary>The form element, or the whole page when it holds no form.</summary>
        public HtmlElement Form { get; private set; }

        public List<TextField> Fields { get; private set; }

        /// <summary>The outer HTML of the index-th form of the page, counting from 0, or an empty string.</summary>
        public static string GetFormHtmlByIndex(string html, int index)
        {
            HtmlElementList forms = HtmlDocument.Create(html).GetElementsByTagName("form");
            return index < forms.Count ? forms[index].HTML : string.Empty;
        }

        /// <summary>
        /// Reads the first form of a page or form fragment: inputs, selects and textareas in order.
        /// Every submit button is a field; a site class removes those it does not click.
        /// </summary>
        public static HousePostWebPage Create(string html)
        {
            HtmlDocument document = HtmlDocument.Create(html);
            HtmlElementList forms = document.GetElementsByTagName("form");
            HousePostWebPage page = new HousePostWebPage();
            page.Form = forms.Count > 0 ? forms[0] : document.Root;
            foreach (HtmlAgilityPack.HtmlNode node in page.Form.Node.Descendants())
            {
                HtmlElement element = new HtmlElement(node);
                if (node.Name == "textarea")
                {
                    page.Fields.Add(new TextField(element, element.Text));
                }
                else if (node.Name == "select")
                {
                    HtmlElementList options = element.GetElementsByTagName("option");
                    HtmlElement selected = options.FirstOrDefault(o => o.GetAttributeString("selected", null) != null) ?? options.FirstOrDefault();
                    page.Fields.Add(new TextField(element, selected == null ? string.Empty : OptionValue(selected)));
                }
                else if (node.Name == "input" && !UnpostedInputs.Contains(element.GetAttributeString("type", string.Empty).ToLowerInvariant()))
                {
                    string type = element.GetAttributeString("type", string.Empty).ToLowerInvariant();
                    string defaultValue = type == "radio" || type == "checkbox" ? "on" : string.Empty;
                    page.Fields.Add(new TextField(element, element.GetAttributeString("value", defaultValue)));
                }
            }
            return page;
        }

        /// <summary>Sets the first field of that name, adding it when the form has none.</summary>
        public void SetValue(string name, string value)
        {
            if (name == null)
                return;
            List<TextField> fields = GetFieldsByName(name);
            if (fields.Count == 0)
            {
                Fields.Add(new TextField(name, value));
                return;
            }
            TextField field = fields.Find(f => f.Type != TextFieldType.Other && f.FieldValue == value) ?? fields[0];
            field.FieldValue = value;
            Check(field);
        }

        public TextField GetFieldByName(string name)
        {
            return Fields.Find(f => f.FieldName == name);
        }

        public List<TextField> GetFieldsByName(string name)
        {
            return Fields.FindAll(f => f.FieldName == name);
        }

        public TextField GetFieldById(string elementId)
        {
            return Fields.Find(f => f.Ele != null && f.Ele.GetAttributeString("id", null) == elementId);
        }

        public TextField GetFieldByHtmlElement(HtmlElement element)
        {
            return Fields.Find(f => element.Equals(f.Ele));
        }

        public void Remove(string name)
        {
            Fields.RemoveAll(f => f.FieldName == name);
        }

        public void AddField(TextField field)
        {
            Fields.Add(field);
        }

        /// <summary>Sets the value of an input, textarea or select; a radio or checkbox is also checked.</summary>
        public void SetFieldValue(HtmlElement element, string value)
        {
            TextField field = GetFieldByHtmlElement(element);
            if (field == null)
            {
                field = new TextField(element, value);
                Fields.Add(field);
            }
            field.FieldValue = value;
            Check(field);
        }

        /// <summary>
        /// Chooses the option whose text is the given text, else one whose text contains it or is
        /// contained in it; failing that the option at defaultIndex, when there is one.
        /// </summary>
        public void SetSelectByText(HtmlElement select, string text, int defaultIndex = 0)
        {
            HtmlElementList options = select.GetElementsByTagName("option");
            int index = FindText(options.Select(o => o.Text).ToList(), text);
            SelectOption(select, options, index < 0 ? defaultIndex : index);
        }

        /// <summary>Chooses the option with that value, else the one at defaultIndex. An input just takes the value.</summary>
        public void SetSelectByValue(HtmlElement select, string value, int defaultIndex = 0)
        {
            if (select.TagName != "select")
            {
                SetFieldValue(select, value);
                return;
            }
            HtmlElementList options = select.GetElementsByTagName("option");
            int index = options.FindIndex(o => OptionValue(o) == value);
            SelectOption(select, options, index < 0 ? defaultIndex : index);
        }

        /// <summary>Checks the radio of the group whose following text matches, else the one at defaultIndex.</summary>
        public void SelectRadioByNextText(HtmlElement firstRadio, string text, int defaultIndex = 0)
        {
            List<TextField> radios = Group(firstRadio);
            int index = FindText(radios.Select(r => NextText(r.Ele)).ToList(), text);
            CheckAt(radios, index < 0 ? defaultIndex : index);
        }

        /// <summary>Checks the radio of the group with that value, else the one at defaultIndex.</summary>
        public void SelectedRadioByValue(HtmlElement firstRadio, string value, int defaultIndex = 0)
        {
            List<TextField> radios = Group(firstRadio);
            int index = radios.FindIndex(r => r.FieldValue == value);
            CheckAt(radios, index < 0 ? defaultIndex : index);
        }

        /// <summary>Checks each checkbox of the group whose following text is one of the texts, or, with partial, contains or is contained in one.</summary>
        public void SelectedCheckboxByNextText(HtmlElement firstCheckbox, List<string> texts, bool partial = false)
        {
            CheckMatching(firstCheckbox, texts, partial, NextText);
        }

        public void SelectedCheckboxByParentText(HtmlElement firstCheckbox, List<string> texts, bool partial)
        {
            CheckMatching(firstCheckbox, texts, partial, e => e.Parent.Text.Trim());
        }

        /// <summary>Checks each checkbox of the group whose value is one of the values.</summary>
        public void SelectedCheckboxByValues(HtmlElement firstCheckbox, List<string> values, bool partial = false)
        {
            CheckMatching(firstCheckbox, values, partial, e => GetFieldByHtmlElement(e).FieldValue);
        }

        private void CheckMatching(HtmlElement first, List<string> wanted, bool partial, Func<HtmlElement, string> label)
        {
            foreach (TextField box in Group(first))
            {
                string text = label(box.Ele);
                if (wanted.Any(w => !string.IsNullOrEmpty(w) && !string.IsNullOrEmpty(text)
                    && (w == text || partial && (w.Contains(text) || text.Contains(w)))))
                    box.Checked = true;
            }
        }

        /// <summary>
        /// The radios or checkboxes that go with the first: those of its name, or for a checkbox
        /// alone under its name, the checkboxes of its table cell (or parent) from it on.
        /// </summary>
        private List<TextField> Group(HtmlElement first)
        {
            TextField field = GetFieldByHtmlElement(first);
            List<TextField> group = Fields.FindAll(f => f.Type == field.Type && f.FieldName == field.FieldName);
            if (group.Count > 1 || field.Type != TextFieldType.CheckBox)
                return group;
            HtmlElement cell = first.Parent;
            while (cell.TagName != "td" && cell.Parent != null && cell.Parent.Node.NodeType == HtmlAgilityPack.HtmlNodeType.Element)
                cell = cell.Parent;
            if (cell.TagName != "td")
                cell = first.Parent;
            List<HtmlElement> boxes = cell.GetElementsByTagName("input");
            return Fields.FindAll(f => f.Type == TextFieldType.CheckBox && boxes.Contains(f.Ele) && Fields.IndexOf(f) >= Fields.IndexOf(field));
        }

        private void CheckAt(List<TextField> fields, int index)
        {
            if (index >= 0 && index < fields.Count)
                Check(fields[index]);
        }

        private void Check(TextField field)
        {
            if (field.Type == TextFieldType.Radio)
                Fields.FindAll(f => f.Type == TextFieldType.Radio && f.FieldName == field.FieldName).ForEach(f => f.Checked = false);
            if (field.Type != TextFieldType.Other)
                field.Checked = true;
        }

        private void SelectOption(HtmlElement select, HtmlElementList options, int index)
        {
            if (index >= 0 && index < options.Count)
                SetFieldValue(select, OptionValue(options[index]));
        }

        private static string OptionValue(HtmlElement option)
        {
            return option.GetAttributeString("value", null) ?? option.Text.Trim();
        }

        /// <summary>The first text after the element, before the next field.</summary>
        private static string NextText(HtmlElement element)
        {
            for (HtmlNode node = element.Next; node != null; node = node.Next)
            {
                HtmlElement next = node as HtmlElement;
                if (next != null && (next.TagName == "input" || next.TagName == "select" || next.TagName == "textarea"))
                    break;
                string text = node.NodeText.Trim();
                if (text.Length > 0)
                    return text;
            }
            return string.Empty;
        }

        /// <summary>The index of the same text, else of one containing it, else of one it contains; -1 for none.</summary>
        private static int FindText(List<string> texts, string text)
        {
            if (string.IsNullOrEmpty(text))
                return -1;
            text = text.Trim();
            texts = texts.Select(t => t.Trim()).ToList();
            int index = texts.IndexOf(text);
            if (index < 0)
                index = texts.FindIndex(t => t.Length > 0 && t.Contains(text));
            if (index < 0)
                index = texts.FindIndex(t => t.Length > 0 && text.Contains(t));
            return index;
        }
    }
}
