/*
 * Builds the service log page's view tree in code, binding every control by property path to the
 * page's binding context rather than setting values directly. Three fixed text pairs come first,
 * then log type and sub-type selection, then three value sections. Each value section's visibility
 * follows its own Show flag, so only the inputs relevant to the chosen log type appear. Edits flow
 * back through two-way bindings into EditableModel, and most inputs share the EditEnabled flag to
 * switch between read-only and editable.
 */
using PelnoTra.Controls;
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelnoTra.Models;

namespace PelnoTra.Views
{
    public partial class ServiceLogPage : EditablePage
    {
        /// <summary>
        /// Returns a new root StackLayout; every path below resolves only against whatever binding
        /// context the page carries.
        /// </summary>
        private View BuildServiceLogLayout()
        {
            // Binds the page's own title, so it comes from the binding context rather than from a
            // fixed string.
            this.SetBinding(TitleProperty, "Title");

            var layout = new StackLayout();

            layout.Children.Add(CreateTextPair("EditableModel.EquipmentMajorName"));
            layout.Children.Add(CreateTextPair("EditableModel.EquipmentMinorName"));
            layout.Children.Add(CreateTextPair("EditableModel.ServiceLogAddedByString"));

            // Only the option list is bound here; the chosen type is held by the numeric entry
            // below, bound two-way to ServiceLogTypeID.
            var typePicker = new Picker();
            typePicker.SetBinding(Picker.ItemsSourceProperty, "ServiceLogTypeOptionNotches");
            layout.Children.Add(typePicker);

            var typeEntry = new Entry { Keyboard = Keyboard.Numeric };
            typeEntry.SetBinding(Entry.TextProperty, "EditableModel.ServiceLogTypeID", BindingMode.TwoWay);
            // The placeholder shows the model's ID whenever the type entry is empty.
            typeEntry.SetBinding(Entry.PlaceholderProperty, "EditableModel.ID");
            typeEntry.SetBinding(IsEnabledProperty, "EditEnabled");
            layout.Children.Add(typeEntry);

            var subTypeSection = new StackLayout();
            // Visibility is bound on the section container, so one flag shows or hides the prompt
            // and both inputs together.
            subTypeSection.SetBinding(IsVisibleProperty, "ShowLogSubtypeSection");
            var subTypePrompt = new Label();
            // The prompt text comes from the currently selected log type, so each type can label
            // its own sub-type field.
            subTypePrompt.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.SubTypePrompt");
            subTypeSection.Children.Add(subTypePrompt);
            var subTypePicker = new Picker();
            subTypePicker.SetBinding(IsEnabledProperty, "EditEnabled");
            subTypePicker.SetBinding(Picker.ItemsSourceProperty, "ServiceLogSubTypeOptionNotches");
            subTypeSection.Children.Add(subTypePicker);
            var subTypeEntry = new Entry { Keyboard = Keyboard.Numeric };
            subTypeEntry.SetBinding(IsEnabledProperty, "EditEnabled");
            subTypeEntry.SetBinding(Entry.TextProperty, "EditableModel.ServiceLogSubTypeID", BindingMode.TwoWay);
            subTypeSection.Children.Add(subTypeEntry);
            layout.Children.Add(subTypeSection);

            var userValueSection = new StackLayout();
            userValueSection.SetBinding(IsVisibleProperty, "ShowBodyUserValueSection");
            var userValuePrompt = new Label();
            userValuePrompt.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.BodyUserValuePrompt");
            userValueSection.Children.Add(userValuePrompt);
            var userValuePicker = new Picker();
            userValuePicker.SetBinding(IsEnabledProperty, "EditEnabled");
            userValuePicker.SetBinding(Picker.ItemsSourceProperty, "BodyUserValueNotches");
            userValueSection.Children.Add(userValuePicker);
            var userValueEntry = new Entry { Keyboard = Keyboard.Numeric };
            userValueEntry.SetBinding(IsEnabledProperty, "EditEnabled");
            userValueEntry.SetBinding(Entry.TextProperty, "EditableModel.BodyUserValue", BindingMode.TwoWay);
            userValueSection.Children.Add(userValueEntry);
            layout.Children.Add(userValueSection);

            var stringValueSection = new StackLayout();
            stringValueSection.SetBinding(IsVisibleProperty, "ShowBodyStringValueSection");
            var stringValuePrompt = new Label();
            stringValuePrompt.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.BodyStringValuePrompt");
            stringValueSection.Children.Add(stringValuePrompt);
            // Kept in a member rather than a local so the same editor instance stays reachable
            // after building; calling this method again replaces it.
            TextValueEditor = new ExtendedEditor();
            TextValueEditor.SetBinding(IsEnabledProperty, "EditEnabled");
            TextValueEditor.SetBinding(Editor.TextProperty, "EditableModel.BodyStringValue", BindingMode.TwoWay);
            stringValueSection.Children.Add(TextValueEditor);
            layout.Children.Add(stringValueSection);

            var dateValueSection = new StackLayout();
            dateValueSection.SetBinding(IsVisibleProperty, "ShowDateValueSection");
            var dateValuePrompt = new Label();
            dateValuePrompt.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.DateValuePrompt");
            dateValueSection.Children.Add(dateValuePrompt);
            var datePicker = new DatePicker();
            datePicker.SetBinding(IsEnabledProperty, "EditEnabled");
            // Two-way binding writes the picked date straight back to DateValue.
            datePicker.SetBinding(DatePicker.DateProperty, "EditableModel.DateValue", BindingMode.TwoWay);
            dateValueSection.Children.Add(datePicker);
            layout.Children.Add(dateValueSection);

            return layout;
        }

        /// <summary>
        /// Label and entry bind to the same path, so the label shows the current value of the field
        /// the entry edits, while only the entry writes changes back and only when EditEnabled
        /// allows.
        /// </summary>
        private static View CreateTextPair(string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, path, BindingMode.TwoWay);
            entry.SetBinding(IsEnabledProperty, "EditEnabled");
            return new StackLayout { Children = { label, entry } };
        }
    }
}
