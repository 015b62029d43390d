/*
 * Keeps an Entry's text to a number. On Android the text is cleaned once, when editing completes.
 * On other platforms every text change is checked: values of one billion or more are trimmed, and
 * text that does not parse is filtered. Attach and detach pick the handler by the same platform
 * test, so the handler removed is the one that was added.
 */
using System;
using System.Linq;
using PelnoTra.Constants;
using Xamarin.Forms;

namespace PelnoTra.Behaviors
{
    public class FloatValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            if(Device.RuntimePlatform == Device.Android)
            {
                entry.Completed += Entry_Completed;
            }
            else
            {
                entry.TextChanged += Entry_TextChanged;
            }
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                entry.Completed -= Entry_Completed;
            }
            else
            {
                entry.TextChanged -= Entry_TextChanged;
            }
            base.OnDetachingFrom(entry);
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs args)
        {
            // Empty or whitespace text is left alone, so a cleared field stays empty.
            if (string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                return;
            }
            int separatorCount = 0;
            float num;
            // Parsing uses the current culture, so the device locale decides which characters
            // parse as part of a number.
            bool isValid = float.TryParse(args.NewTextValue, out num);
            if (isValid)
            {
                // A value of at least one billion loses its last character, e.g. "1000000000"
                // becomes "100000000". Setting Text raises TextChanged again, and that call checks
                // the shorter value.
                if(num >= 1000000000)
                {
                    if(Device.RuntimePlatform == Device.Android)
                    {
                        ((Entry)sender).Text = args.OldTextValue;
                        ((Entry)sender).TextTransform = TextTransform.Uppercase;
                        ((Entry)sender).Text = args.OldTextValue;
                    }
                    else
                    {
                        ((Entry)sender).Text = args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                        ((Entry)sender).TextTransform = TextTransform.Uppercase;
                    }

                }
                else
                {
                    ((Entry)sender).TextTransform = TextTransform.Uppercase;
                }
            }
            else
            {
                // Commas and periods are counted together. The loop stops once a second one is
                // seen, because only "more than one" matters.
                for (int i = 0; i < args.NewTextValue.Length; i++)
                {
                    if (args.NewTextValue[i].ToString() == StringConstants.Comma || args.NewTextValue[i].ToString() == StringConstants.Period)
                    {
                        separatorCount++;
                    }

                    if (separatorCount > 1)
                        break;
                }

                string filteredString;
                // With two or more separators, every separator is dropped, e.g. "1.2.3" becomes
                // "123". With at most one, digits and both separator characters are kept, e.g.
                // "12a.5" becomes "12.5".
                if(separatorCount > 1)
                {
                    filteredString = new string(args.NewTextValue.Where(c => char.IsDigit(c)).ToArray());
                }
                else
                {
                    filteredString = new string(args.NewTextValue.Where(c => char.IsDigit(c)
                                                                    || c == StringConstants.CommaChar
                                                                    || c == StringConstants.PeriodChar)
                                                                    .ToArray());
                }

                ((Entry)sender).Text = filteredString;

                if(Device.RuntimePlatform == Device.Android)
                {
                    DependencyServices.ToggleForceKeyBoardHelper.ForceOpenKeyboard((Entry)sender);
                }
            }
        }

        void Entry_Completed(object sender, EventArgs e)
        {
            // A null Text is skipped because the filter below has to enumerate a string.
            if (((Entry)sender).Text == null)
                return;
            // Unlike the per-change handler, this keeps every comma and period whatever their
            // count, so "1.2.3" stays "1.2.3".
            string filteredString = new string(((Entry)sender).Text.Where(c => char.IsDigit(c)
                                                                         || c == StringConstants.CommaChar 
                                                                         || c == StringConstants.PeriodChar).ToArray());
            ((Entry)sender).Text = filteredString;
        }
    }
}
