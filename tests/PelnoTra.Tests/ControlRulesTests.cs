/*
 * Builds the app's collections, layouts, controls and view models in code and checks the events,
 * children and values they produce. The first test follows one range collection's change events,
 * then swaps and clears a list layout's source. The second sets notches and a slider view
 * repeatedly; it passes as long as nothing throws and the layout ends with no children. The third
 * opens a Phone only so that the check box cell can reach the platform, then checks bindings, a
 * command and a view model flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using PelnoTra.Controls;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Layouts;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// The rules of the app's own controls, layouts and collections that its pages rest on: the
    /// events a collection raises, the list layout following its source, the slider taking any
    /// notches, and the views following the values bound to them.
    /// </summary>
    public class ControlRulesTests
    {
        [Fact]
        public void CollectionsRaiseEventsThatListenersCanApplyAndListsFollowTheirSource()
        {
            // Starting from "a", AddRange must raise a single Add event at index 1 holding both
            // new items. RemoveItems must raise a single Remove event listing "a" and "c", even
            // though they are not adjacent, and only "b" is left.
            var collection = new RangeObservableCollection<string> { "a" };
            var events = new List<NotifyCollectionChangedEventArgs>();
            collection.CollectionChanged += (sender, e) => events.Add(e);

            collection.AddRange(new[] { "b", "c" });
            collection.RemoveItems(new[] { "a", "c" });

            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Equal(1, events[0].NewStartingIndex);
            Assert.Equal(new[] { "b", "c" }, events[0].NewItems.Cast<string>());
            Assert.Equal(NotifyCollectionChangedAction.Remove, events[1].Action);
            Assert.Equal(new[] { "a", "c" }, events[1].OldItems.Cast<string>());
            Assert.Equal(new[] { "b" }, collection);

            // A replaced source is no longer followed, and no source shows no rows.
            var first = new ObservableCollection<object> { "one" };
            var second = new ObservableCollection<object> { "two" };
            var list = new StackListLayout { ItemTemplate = new DataTemplate(typeof(Label)) };
            list.ItemsSource = first;
            // After the source is replaced, adding to the first source must leave the rows alone.
            // Each row's binding context is an item of the current source.
            list.ItemsSource = second;
            first.Add("three");
            Assert.Equal(new object[] { "two" }, list.Children.Select(c => c.BindingContext));
            list.ItemsSource = null;
            Assert.Empty(list.Children);
        }

        [Fact]
        public void SliderTakesAnyNotchesAndItsLayoutAnySlider()
        {
            var slider = new NotchedSlider();
            // No assertion follows: negative values and then a single notch must both be accepted
            // without throwing.
            slider.Notches = new List<NotchValue> { new NotchValue { IntValue = -3, DisplayValue = "Low" }, new NotchValue { IntValue = -1, DisplayValue = "High" } };
            slider.Notches = new List<NotchValue> { new NotchValue { IntValue = 7, DisplayValue = "Only" } };

            var layout = new SliderLayout();
            // The layout is laid out before any slider exists. Setting a slider and then clearing
            // it must leave no children.
            layout.Layout(new Rectangle(0, 0, 200, 40));
            layout.SliderView = new Slider();
            layout.SliderView = null;
            Assert.Empty(layout.Children);
        }

        [Fact]
        public void ViewsFollowTheValuesBoundToThem()
        {
            // The check box asks the platform which images to use.
            using var phone = new Phone();
            var cell = new CheckBoxCell();
            // Single throws unless the cell's grid holds exactly one state button and one label,
            // which then follow On and Text.
            var button = ((Grid)cell.Content).Children.OfType<StatefulButton>().Single();
            var label = ((Grid)cell.Content).Children.OfType<Label>().Single();
            cell.On = true;
            cell.Text = "East Civil";
            Assert.True(button.State);
            Assert.Equal("East Civil", label.Text);

            bool cleared = false;
            // Executing the pad's DeleteCommand must run the custom clear command that was
            // supplied.
            var pad = new SignaturePadViewX { CustomClearCommand = new Command(() => cleared = true) };
            pad.DeleteCommand.Execute(null);
            Assert.True(cleared);

            // The constructor takes null here. Clearing EditableModel must turn the file records
            // section off instead of throwing.
            var resource = new ResourcePageViewModel(null) { EditableModel = new ResourceModel() };
            resource.EditableModel = null;
            Assert.False(resource.ShowAllFileRecordsSection);
        }
    }
}
