/*
 * Builds, in code, the view for one service log reading row: a ServiceLogReadingView whose title,
 * value and scheduled detail fields bind to properties of the row's item, while editability and
 * visibility follow the page's EditEnabled flag. Both value fields start hidden, and only
 * multi-triggers show them; the detail field also needs IsScheduled. FindSelf supplies the binding
 * source for EditEnabled by searching the name scopes of parentValues for an element named "self",
 * so parentValues must be set before LoadDataTemplate is called.
 */
namespace PelnoTra.Views
{
    using PelnoTra.CustomViews;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class ServiceLogPage : EditablePage
    {
        private sealed partial class ReadingTemplate
        {
            /// <summary>
            /// Searched in order by FindSelf; the first object whose name scope holds "self" wins.
            /// </summary>
            internal object[] parentValues;
            internal ServiceLogPage root;

            internal object LoadDataTemplate()
            {
                var readingView = new ServiceLogReadingView();
                // Null when no parent scope has "self"; the EditEnabled bindings below then have
                // no source to read from.
                var self = FindSelf();

                readingView.SetBinding(ServiceLogReadingView.TitleProperty, "ReadingType");
                readingView.SetBinding(ServiceLogReadingView.ValuePromptProperty, "Prompt");
                readingView.SetBinding(ServiceLogReadingView.ValueProperty, "ReadingValue");
                readingView.SetBinding(ServiceLogReadingView.ValueSuffixProperty, "Suffix");
                // Hidden by default, so the trigger below is what shows the field.
                readingView.SetValue(ServiceLogReadingView.ValueIsVisibleProperty, false);
                // Reads EditEnabled from the located element's BindingContext, because the row's
                // own context is the reading item.
                readingView.SetBinding(ServiceLogReadingView.ValueIsEnabledProperty, new Binding("BindingContext.EditEnabled", source: self));

                readingView.SetBinding(ServiceLogReadingView.DetailValuePromptProperty, "ScheduledPrompt");
                readingView.SetBinding(ServiceLogReadingView.DetailValueProperty, "ScheduledValue");
                // The detail value reuses the main value's Suffix.
                readingView.SetBinding(ServiceLogReadingView.DetailValueSuffixProperty, "Suffix");
                readingView.SetValue(ServiceLogReadingView.DetailValueIsVisibleProperty, false);
                readingView.SetBinding(ServiceLogReadingView.DetailValueIsEnabledProperty, new Binding("BindingContext.EditEnabled", source: self));

                var valueTrigger = new MultiTrigger(typeof(ServiceLogReadingView));
                valueTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("BindingContext.EditEnabled", source: self),
                    Value = "true"
                });
                valueTrigger.Setters.Add(new Setter
                {
                    Property = ServiceLogReadingView.ValueIsVisibleProperty,
                    Value = true
                });
                readingView.Triggers.Add(valueTrigger);

                // A multi-trigger applies its setter only while every condition holds, so the
                // detail value shows only for scheduled readings during editing.
                var detailTrigger = new MultiTrigger(typeof(ServiceLogReadingView));
                detailTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("IsScheduled"),
                    Value = "true"
                });
                detailTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("BindingContext.EditEnabled", source: self),
                    Value = "true"
                });
                detailTrigger.Setters.Add(new Setter
                {
                    Property = ServiceLogReadingView.DetailValueIsVisibleProperty,
                    Value = true
                });
                readingView.Triggers.Add(detailTrigger);

                return readingView;
            }

            private object FindSelf()
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        // The null-conditional skips parents that have no name scope.
                        var found = NameScope.GetNameScope(bindable)?.FindByName("self");
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                // Reached when parentValues is empty or no scope names "self".
                return null;
            }
        }
    }
}
