/*
 * Replaces marker strings in help or label text with values from a key-to-value table, where a
 * value is either fixed or a delegate computed on each call against an optional context object.
 * HandleRTLLabel runs the substitution, converts the result with HTML2RTF and puts it into a
 * RichTextLabel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ZalriLio.Licensing.Client.ServerComms;

namespace ZalriLio.Licensing.Client.WizardBaseClasses
{
  internal class DataInserts
  {
    protected readonly Dictionary<string, object> m_disctSubstitutions;
    readonly object m_objContext = null;
    /// <summary>
    /// The given dictionary is kept as is, so Add and Remove on this instance change the caller's
    /// table; the copying constructor below gives a separate table instead.
    /// </summary>
    internal DataInserts(Dictionary<string, object> dictSubstitutions)
    {
      m_disctSubstitutions = dictSubstitutions;
    }

    internal DataInserts(DataInserts di) : this(di, null) { }
    internal DataInserts(DataInserts di, object objContext)
    {
      m_disctSubstitutions = new Dictionary<string, object>(di.m_disctSubstitutions);
      m_objContext = objContext;
    }

    internal string HandleInserts(string strBeforeInserts)
    {
      return HandleInserts(new StringBuilder(strBeforeInserts));
    }

    internal void Add(string key, object value)
    {
      m_disctSubstitutions.Add(key, value);
    }

    internal void Remove(string key)
    {
      m_disctSubstitutions.Remove(key);
    }

    protected string HandleInserts(StringBuilder strb)
    {
      foreach (string strKey in m_disctSubstitutions.Keys)
      {
        object objectValue;
        if (m_disctSubstitutions.TryGetValue(strKey, out objectValue))
        {
          // Only keys containing both a '{' and a '}' are substituted, and any other key is
          // skipped; for example key "{Name}" with value "X" turns "Hi {Name}" into "Hi X".
          if (strKey.IndexOf('{') != -1 && strKey.IndexOf('}') != -1)
          {
            //its a formatted string
            if (objectValue is Delegate)
            {
              try
              {
                // The delegate is called with the context object, which is null unless one was
                // given, and its result is cast to string; if it throws or returns a non-string,
                // the marker is removed instead.
                strb.Replace(strKey, (string) ((Delegate) objectValue).DynamicInvoke(m_objContext));
              }
              catch
              {
                strb.Replace(strKey, ""); // just get rid of marker string by replacing with nothing
              }
            }
            else
            {
              strb.Replace(strKey, objectValue.ToString());
            }
          }
        }
      }
      return strb.ToString();
    }

    // If the text cannot be converted to RTF, put up the raw text 
    internal void HandleRTLLabel(string strBefore, ref RichTextLabel rtlNote)
    {
      string strRaw = HandleInserts(new StringBuilder(strBefore));
      string rtfText = HTML2RTF.StrHTML2RTF(strRaw);
      // An empty result means the conversion failed, so the substituted plain text is shown.
      if (rtfText == "")
      {
        rtlNote.Text = strRaw;
      }
      else
      {
        try
        {
          rtlNote.RTFText = rtfText;
        }
        catch
        {
          rtlNote.Text = strRaw;
        }
      }
    }
  }
}
