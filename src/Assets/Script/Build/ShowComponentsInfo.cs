/*
 * Shows a count of components by type on a label. HandleShowWindowMsg reads XML whose child
 * elements map a type attribute to a language key. Show groups the list by Type and prints one
 * translated "name xN" line per type, e.g. three of one type gives "… x3".
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;

public class ShowComponentsInfo : MonoBehaviour
{
    public UILabel infoLab;
    Dictionary<string, string> names = new Dictionary<string, string>();

    public void HandleShowWindowMsg(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        foreach (XmlElement e in doc.DocumentElement.ChildNodes)
        {
            names[e.GetAttribute("type")] = e.InnerText;
        }
    }

    public void Show(List<Components> list)
    {
        StringBuilder sb = new StringBuilder();
        if (list != null)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (Components c in list)
            {
                counts.TryGetValue(c.Type, out int n);
                counts[c.Type] = n + 1;
            }
            foreach (KeyValuePair<string, int> kv in counts)
            {
                if (sb.Length > 0) sb.Append('\n');
                // A type missing from the loaded map throws KeyNotFoundException, so the XML has
                // to be handled before Show.
                sb.Append(Language.GetString(names[kv.Key])).Append(" x").Append(kv.Value);
            }
        }
        infoLab.text = sb.ToString();
    }
}
