/*
 * Turns the values of an enum type into display texts and hands them either to a caller's action
 * or to a combo box's list store. Values lists the enum's values minus the excluded ones. GetText
 * finds each text in the resource lookup, then in the value's description attribute, and falls
 * back to Humanize. Populate reuses the ListStore a layout gave the combo, or builds a two-column
 * store with a text renderer. It then appends one (text, value) row per value and makes the first
 * row the predicate accepts the active one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Daldevel.Resources;
using Gtk;

namespace Client.Helpers
{
    // Enum values with their display texts, and combo boxes filled with them. A combo's model holds the text in
    // column 0 and the value itself in column 1 (the layouts give such combos a (text, GtkSharpValue) list store).
    public static class EnumHelper
    {
        /// <summary>
        /// Runs the action once per enum value, in the order Enum.GetValues returns them, skipping
        /// the excluded values.
        /// </summary>
        public static void EachValue<T>(Action<T> action, params T[] excluded)
        {
            foreach (T value in Values(excluded))
                action(value);
        }

        /// <summary>
        /// Works like EachValue, but passes each value's display text from GetText along with the
        /// value.
        /// </summary>
        public static void EachLocalizedValue<T>(Action<T, string> action, params T[] excluded)
        {
            foreach (T value in Values(excluded))
                action(value, GetText(value));
        }

        /// <summary>
        /// Unlike the other helpers, takes its values from the caller, in the caller's order and
        /// with duplicates kept; a null list does nothing.
        /// </summary>
        public static void EachLocalizedValuesFromList<T>(IEnumerable<T> values, Action<T, string> action)
        {
            if (values == null)
                return;

            foreach (T value in values)
                action(value, GetText(value));
        }

        /// <summary>
        /// Fills the combo with every value of T except the excluded ones; isSelected picks the
        /// active row.
        /// </summary>
        public static void PopulateLocalized<T>(this ComboBox comboBox, Func<T, bool> isSelected, params T[] excluded)
        {
            Populate(comboBox, Values(excluded), isSelected);
        }

        /// <summary>
        /// A null list leaves the combo with an emptied store.
        /// </summary>
        public static void PopulateLocalizedFromList<T>(this ComboBox comboBox, IEnumerable<T> values, Func<T, bool> isSelected)
        {
            Populate(comboBox, values ?? Enumerable.Empty<T>(), isSelected);
        }

        // The display text of an enum value: the resource text "<EnumType>_<Value>", else its [Description], else
        // its name with spaces between the words ("SmartSizing" -> "Smart sizing").
        public static string GetText<T>(T value)
        {
            // A null value (a nullable or reference T) has no text.
            if (value == null)
                return string.Empty;

            Type type = value.GetType();
            string name = value.ToString();

            // The resource key for DisplayStyle.Scrollbar is "DisplayStyle_Scrollbar". Only a null
            // lookup result falls through to the next source; an empty string is returned as it
            // is.
            string text = ResourceLookup.GetString(type.Name + "_" + name);
            if (text != null)
                return text;

            // GetField finds a field only for a named value, so an undefined number such as "5"
            // gets null here and goes on to Humanize.
            FieldInfo field = type.IsEnum ? type.GetField(name) : null;
            var description = field?.GetCustomAttribute<DescriptionAttribute>();
            if (!string.IsNullOrEmpty(description?.Description))
                return description.Description;

            return Humanize(name);
        }

        private static IEnumerable<T> Values<T>(T[] excluded)
        {
            // Distinct drops aliases: two names with the same underlying value count as one value,
            // so only one of them is listed.
            var values = Enum.GetValues(typeof(T)).Cast<T>().Distinct();
            return excluded == null || excluded.Length == 0 ? values : values.Where(v => !excluded.Contains(v));
        }

        private static void Populate<T>(ComboBox comboBox, IEnumerable<T> values, Func<T, bool> isSelected)
        {
            if (comboBox == null)
                return;

            // The layout's own store is reused so its column types stay as declared; only a combo
            // without a ListStore gets a new store and a text cell bound to column 0.
            var store = comboBox.Model as ListStore;
            if (store == null)
            {
                store = new ListStore(typeof(string), typeof(object));
                comboBox.Model = store;
                // Clear removes any renderers the combo already had, so the text is not drawn
                // twice.
                comboBox.Clear();
                var cell = new CellRendererText();
                comboBox.PackStart(cell, true);
                comboBox.AddAttribute(cell, "text", 0);
            }
            else
            {
                store.Clear();
            }

            // Only the first value the predicate accepts becomes active; with no predicate or no
            // match, no row is made active here.
            bool selected = false;
            foreach (T value in values)
            {
                TreeIter iter = store.AppendValues(GetText(value), value);
                if (!selected && isSelected != null && isSelected(value))
                {
                    comboBox.SetActiveIter(iter);
                    selected = true;
                }
            }
        }

        private static string Humanize(string name)
        {
            // Names with underscores only have the underscores turned into spaces, keeping their
            // case: "ADD_ENTRY" gives "ADD ENTRY".
            if (string.IsNullOrEmpty(name) || name.Contains("_"))
                return name?.Replace('_', ' ');

            var text = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                // A word starts at a capital that follows a lower-case letter, or at the last
                // capital of a run that is followed by a lower-case letter: in "HTMLPage" the P
                // starts a word, so the result is "HTML page".
                bool wordStart = i > 0 && char.IsUpper(c) && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1])));
                if (wordStart)
                {
                    text.Append(' ');
                    // A capital followed by another capital stays upper case as the start of an
                    // acronym: "OpenGL" gives "Open GL", while "SmartSizing" gives "Smart sizing".
                    bool acronym = i + 1 < name.Length && char.IsUpper(name[i + 1]);
                    text.Append(acronym ? c : char.ToLowerInvariant(c));
                }
                else
                {
                    text.Append(c);
                }
            }

            return text.ToString();
        }
    }
}
