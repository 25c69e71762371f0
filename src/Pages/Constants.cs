/*
 * Holds a shared settable modification counter, fixed maximum lengths for new category, template
 * and group fields, a constant marker string, and a helper that finds where a text's first line
 * ends, capped at a maximum.
 */
using System;
using System.Timers;
using System.Xml.Schema;

namespace LormeRia.Pages
{
    public static class Constants
    {
        /// <summary>
        /// Process-wide static state that starts at zero and changes only through the
        /// TplModifications setter.
        /// </summary>
        private static int _tplModifications = 0;

        public static int TplModifications
        {
            get { return _tplModifications; }
            set { _tplModifications = value; }
        }

        public static int FirstLineIndex(string text, int maxindex = 70)
        {
            int pos = text.IndexOf(Environment.NewLine);
            // A newline found at index 0 counts as not found, so such text falls back to maxindex.
            if (pos <= 0)
            {
                pos = text.IndexOf('\n');
            }
            if (pos <= 0 || pos > maxindex)
            {
                pos = maxindex;
            }

            // Clamps the maxindex fallback to the text's length; for "abc" with no newline, pos
            // goes from -1 to 70 and then to 3.
            if (pos > text.Length)
            {
                pos = text.Length;
            }

            return pos;
        }

        public static int NewCategoryMaxLength
        {
            get { return 75; }
        }

        public static int NewTemplateIdMaxLength
        {
            get { return 100; }
        }

        public static int NewTemplateDisplayNameMaxLength
        {
            get { return 100; }
        }

        public static int NewTemplateAuthorMaxLength
        {
            get { return 100; }
        }

        public static int NewTemplateDescriptionMaxLength
        {
            get { return 150; }
        }

        public static int NewGroupDisplayNameMaxLength
        {
            get { return 100; }
        }

        public static int NewGroupUniqueNameMaxLength
        {
            get { return 100; }
        }

        public static int NewGroupDescriptionMaxLength
        {
            get { return 150; }
        }

        public static String RegistryResetVal
        {
            get { return "CTXOE_NoValue"; }
        }
    }
}
