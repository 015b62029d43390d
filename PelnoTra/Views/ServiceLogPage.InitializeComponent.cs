/*
 * Builds the service log editor in code, binding section visibility and field values to the
 * binding context.
 */
using System;
using PelnoTra.Controls;
using PelnoTra.Layouts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PelnoTra.Views
{
    public partial class ServiceLogPage : EditablePage
    {
        /// <summary>
        /// Converters are looked up in page resources first, then application resources.
        /// </summary>
        private void InitializeComponent()
        {
            IValueConverter GetConverter(string key) =>
                (IValueConverter)(Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key]);

            self = this;
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("self", this);
            SetBinding(Page.TitleProperty, "Title");
            BackgroundColor = Color.White;

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var contentStack = new StackLayout
            {
                Padding = new Thickness(16.0, 16.0, 16.0, 16.0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 16.0
            };

            // Equipment names
            var equipmentStack = new StackLayout();
            equipmentStack.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("EditableModel.EquipmentMajorName", converter: GetConverter("strExistsConverter")));

            var equipmentMajorLabel = new Label
            {
                FontSize = 17,
                FontAttributes = FontAttributes.Bold
            };
            equipmentMajorLabel.SetBinding(Label.TextProperty, "EditableModel.EquipmentMajorName");
            equipmentStack.Children.Add(equipmentMajorLabel);

            var equipmentMinorLabel = new Label
            {
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Italic
            };
            equipmentMinorLabel.SetBinding(Label.TextProperty, "EditableModel.EquipmentMinorName");
            equipmentMinorLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("EditableModel.EquipmentMinorName",
                    converter: GetConverter("strNotEqualConverter"),
                    converterParameter: new Binding("EditableModel.EquipmentMajorName")));
            equipmentStack.Children.Add(equipmentMinorLabel);
            contentStack.Children.Add(equipmentStack);

            var addedByLabel = new Label
            {
                TextColor = Color.Gray
            };
            addedByLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("EditableModel.ServiceLogAddedByString", converter: GetConverter("strExistsConverter")));
            addedByLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogAddedByString");
            contentStack.Children.Add(addedByLabel);

            // Log type
            contentStack.Children.Add(new Label { Text = "Log type" });

            var logTypePicker = new ExtendedPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            logTypePicker.FontSize = Device.GetNamedSize(NamedSize.Large, logTypePicker);
            logTypePicker.SetBinding(ExtendedPicker.NotchesProperty, "ServiceLogTypeOptionNotches");
            logTypePicker.SetBinding(ExtendedPicker.IntValueProperty, "EditableModel.ServiceLogTypeID");
            logTypePicker.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("EditableModel.ID", converter: GetConverter("valueIsNullConverter")));
            logTypePicker.PropertyChanged += Handle_PropertyChanged;
            contentStack.Children.Add(logTypePicker);

            // Log subtype
            var subTypeStack = new StackLayout();
            subTypeStack.SetBinding(VisualElement.IsVisibleProperty, "ShowLogSubtypeSection");
            var subTypeLabel = new Label();
            subTypeLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.SubTypePrompt");
            subTypeStack.Children.Add(subTypeLabel);
            var subTypePicker = new ExtendedPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            subTypePicker.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            subTypePicker.SetBinding(ExtendedPicker.NotchesProperty, "ServiceLogSubTypeOptionNotches");
            subTypePicker.SetBinding(ExtendedPicker.IntValueProperty, "EditableModel.ServiceLogSubTypeID");
            subTypeStack.Children.Add(subTypePicker);
            contentStack.Children.Add(subTypeStack);

            // Body user value
            var bodyUserValueStack = new StackLayout();
            bodyUserValueStack.SetBinding(VisualElement.IsVisibleProperty, "ShowBodyUserValueSection");
            var bodyUserValueLabel = new Label();
            bodyUserValueLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.BodyUserValuePrompt");
            bodyUserValueStack.Children.Add(bodyUserValueLabel);
            var bodyUserValuePicker = new ExtendedPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            bodyUserValuePicker.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            bodyUserValuePicker.SetBinding(ExtendedPicker.NotchesProperty, "BodyUserValueNotches");
            bodyUserValuePicker.SetBinding(ExtendedPicker.IntValueProperty, "EditableModel.BodyUserValue");
            bodyUserValueStack.Children.Add(bodyUserValuePicker);
            contentStack.Children.Add(bodyUserValueStack);

            // Body string value
            var bodyStringValueStack = new StackLayout();
            bodyStringValueStack.SetBinding(VisualElement.IsVisibleProperty, "ShowBodyStringValueSection");
            var bodyStringValueLabel = new Label();
            bodyStringValueLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.BodyStringValuePrompt");
            bodyStringValueStack.Children.Add(bodyStringValueLabel);
            var bodyStringValueEntry = new Entry();
            bodyStringValueEntry.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            bodyStringValueEntry.SetBinding(Entry.TextProperty, "EditableModel.BodyStringValue");
            bodyStringValueStack.Children.Add(bodyStringValueEntry);
            contentStack.Children.Add(bodyStringValueStack);

            // Date value
            var dateValueStack = new StackLayout();
            dateValueStack.SetBinding(VisualElement.IsVisibleProperty, "ShowDateValueSection");
            var dateValueLabel = new Label();
            dateValueLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.DateValuePrompt");
            dateValueStack.Children.Add(dateValueLabel);
            var dateValuePicker = new ExtendedDatePicker();
            dateValuePicker.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            dateValuePicker.SetBinding(ExtendedDatePicker.NullableDateProperty, "EditableModel.DateValue");
            dateValueStack.Children.Add(dateValuePicker);
            contentStack.Children.Add(dateValueStack);

            // Time value
            var timeValueStack = new StackLayout();
            timeValueStack.SetBinding(VisualElement.IsVisibleProperty, "ShowTimeValueSection");
            var timeValueLabel = new Label();
            timeValueLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.TimeValuePrompt");
            timeValueStack.Children.Add(timeValueLabel);
            var timeValuePicker = new ExtendedTimePicker();
            timeValuePicker.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            timeValuePicker.SetBinding(ExtendedTimePicker.NullableTimeProperty, "EditableModel.TimeValue");
            timeValueStack.Children.Add(timeValuePicker);
            contentStack.Children.Add(timeValueStack);

            // Scheduled date value
            var scheduledDateStack = new StackLayout();
            scheduledDateStack.SetBinding(VisualElement.IsVisibleProperty, "ShowScheduledDateValueSection");
            var scheduledDateLabel = new Label();
            scheduledDateLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.ScheduledDateValuePrompt");
            scheduledDateStack.Children.Add(scheduledDateLabel);
            var scheduledDatePicker = new ExtendedDatePicker();
            scheduledDatePicker.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            scheduledDatePicker.SetBinding(ExtendedDatePicker.NullableDateProperty, "EditableModel.ScheduledDateValue");
            scheduledDateStack.Children.Add(scheduledDatePicker);
            contentStack.Children.Add(scheduledDateStack);

            // Hush
            var hushStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            hushStack.SetBinding(VisualElement.IsEnabledProperty, "EditableModel.HushEnabled");
            hushStack.SetBinding(VisualElement.IsVisibleProperty, "ShowIsHushableSection");
            hushStack.Children.Add(new Label
            {
                Text = "Hushed",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var hushButton = new StatefulButton
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 80.0
            };
            hushButton.SetValue(StatefulButton.PrimaryColorProperty, Color.Green);
            hushButton.SetValue(StatefulButton.SecondaryColorProperty, Color.White);
            hushButton.SetBinding(StatefulButton.StateProperty,
                new Binding("EditableModel.IsHushed", converter: GetConverter("nullToDefault")));
            hushButton.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            if (Device.RuntimePlatform == Device.Android)
            {
                hushButton.TrueImage = "ic_check_black_24dp.png";
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                hushButton.TrueImage = "ic_check.png";
            }
            hushStack.Children.Add(hushButton);
            contentStack.Children.Add(hushStack);

            // Numeric value
            var numericValueStack = new StackLayout();
            numericValueStack.SetBinding(VisualElement.IsVisibleProperty, "ShowNumericValueSection");
            var numericValueLabel = new Label();
            numericValueLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.NumericValuePrompt");
            numericValueStack.Children.Add(numericValueLabel);
            var numericValueEntry = new DecimalEntry();
            numericValueEntry.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            numericValueEntry.SetBinding(DecimalEntry.ValueProperty, "EditableModel.NumericValue");
            numericValueStack.Children.Add(numericValueEntry);
            contentStack.Children.Add(numericValueStack);

            // String value
            var stringValueStack = new StackLayout();
            stringValueStack.SetBinding(VisualElement.IsVisibleProperty, "ShowStringValueSection");
            var stringValueLabel = new Label();
            stringValueLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.StringValuePrompt");
            stringValueStack.Children.Add(stringValueLabel);
            var stringValueEntry = new Entry();
            stringValueEntry.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            stringValueEntry.SetBinding(Entry.TextProperty,
                new Binding("EditableModel.StringValue", converter: GetConverter("nullToDefault")));
            stringValueStack.Children.Add(stringValueEntry);
            contentStack.Children.Add(stringValueStack);

            // Readings
            var readingsStack = new StackLayout();
            readingsStack.SetBinding(VisualElement.IsVisibleProperty, "ShowServiceLogReadingSection");
            readingsStack.Children.Add(new Label { Text = "Readings" });
            var readingsList = new StackListLayout();
            readingsList.SetBinding(StackListLayout.ItemsSourceProperty, "EditableModel.AllReadings");
            var readingTemplateLoader = new ReadingTemplate();
            var readingTemplate = new DataTemplate(readingTemplateLoader.LoadDataTemplate);
            readingTemplateLoader.parentValues = new object[] { readingTemplate, readingsList, readingsStack, contentStack, scrollView, this };
            readingTemplateLoader.root = this;
            readingsList.SetValue(StackListLayout.ItemTemplateProperty, readingTemplate);
            readingsStack.Children.Add(readingsList);
            contentStack.Children.Add(readingsStack);

            // Text value
            var textValueStack = new StackLayout();
            textValueStack.SetBinding(VisualElement.IsVisibleProperty, "ShowTextValueSection");
            var textValueLabel = new Label();
            textValueLabel.SetBinding(Label.TextProperty, "EditableModel.ServiceLogType.TextValuePrompt");
            textValueStack.Children.Add(textValueLabel);
            var textValueEditor = new ExtendedEditor
            {
                AutoSize = EditorAutoSizeOption.TextChanges
            };
            textValueEditor.SetBinding(VisualElement.IsEnabledProperty, "EditEnabled");
            textValueEditor.SetBinding(Editor.TextProperty, "EditableModel.TextValue");
            textValueEditor.SetValue(ExtendedEditor.LineCountProperty, 1);
            var textValueTrigger = new MultiTrigger(typeof(ExtendedEditor));
            textValueTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("EditEnabled"),
                Value = "true"
            });
            textValueTrigger.Setters.Add(new Setter
            {
                Property = ExtendedEditor.LineCountProperty,
                Value = new Binding("EditableModel.ServiceLogType.TextValueHeight")
            });
            textValueEditor.Triggers.Add(textValueTrigger);
            TextValueEditor = textValueEditor;
            textValueStack.Children.Add(textValueEditor);
            contentStack.Children.Add(textValueStack);

            // File records
            var fileRecordSelector = new FileRecordSelector();
            fileRecordSelector.SetBinding(VisualElement.IsVisibleProperty, "ShowAllFileRecordsSection");
            fileRecordSelector.SetBinding(FileRecordSelector.CreatingUserCustomerProperty, "EditableModel.EditingUserCustomer");
            fileRecordSelector.SetBinding(FileRecordSelector.ActionHandlerProperty, ".");
            fileRecordSelector.SetBinding(FileRecordSelector.FileRecordsProperty, "EditableModel.AllFileRecords");
            fileRecordSelector.SetBinding(FileRecordSelector.EditEnabledProperty, "EditEnabled");

            var hasFilesTrigger = new MultiTrigger(typeof(FileRecordSelector));
            hasFilesTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("EditableModel.AllFileRecords", converter: GetConverter("listNotNullOrEmptyConverter")),
                Value = "true"
            });
            hasFilesTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = true
            });
            fileRecordSelector.Triggers.Add(hasFilesTrigger);

            var canAddFilesTrigger = new MultiTrigger(typeof(FileRecordSelector));
            canAddFilesTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("EditableModel.ServiceLogType", converter: GetConverter("valueExistsConverter")),
                Value = "true"
            });
            canAddFilesTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("EditEnabled"),
                Value = "true"
            });
            canAddFilesTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = true
            });
            fileRecordSelector.Triggers.Add(canAddFilesTrigger);
            contentStack.Children.Add(fileRecordSelector);

            scrollView.Content = contentStack;
            PageContent = scrollView;
        }
    }
}
