/*
 * Renders one row of a dynamic list as a composite view, with bindable strings for left, major,
 * minor, detail and right text, icons, a detail image, and a list of extra actions. Each property
 * change goes through OnPropertyChanged to a Set method that updates one child view. The text
 * setters pass their text through GetStringWithHighlight, so matches of HighlightText are coloured
 * with the PelnoTraGreen resource. SetFormattedText then chooses between plain Text, FormattedText
 * and a hidden label. Tapping the more icon opens an action sheet built from the bound
 * DynamicEntity's actions and navigates through ParentPageViewModel.
 */
using FFImageLoading.Forms;
using Realms;
using PelnoTra.Converters;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class ListDetailCell : ContentView
    {
        #region Bindable Properties
        /// <summary>
        /// Every property below defaults to null; a change raises OnPropertyChanged with the
        /// property's name, which dispatches to the matching Set method so the child view updates
        /// immediately.
        /// </summary>
        public static readonly BindableProperty LeftTextProperty =
            BindableProperty.Create(nameof(LeftText), typeof(string), typeof(ListDetailCell), default(string));

        public static readonly BindableProperty LeftIconProperty =
            BindableProperty.Create(nameof(LeftIcon), typeof(string), typeof(ListDetailCell), default(string));

        public static readonly BindableProperty MajorTextProperty =
            BindableProperty.Create(nameof(MajorText), typeof(string), typeof(ListDetailCell), default(string));

        public static readonly BindableProperty MinorTextProperty =
            BindableProperty.Create(nameof(MinorText), typeof(string), typeof(ListDetailCell), default(string));

        public static readonly BindableProperty DetailTextProperty =
           BindableProperty.Create(nameof(DetailText), typeof(string), typeof(ListDetailCell), default(string));

        /// <summary>
        /// Image source string for the large picture below the text; an empty or whitespace value
        /// hides the whole image area, spinner included.
        /// </summary>
        public static readonly BindableProperty DetailImageProperty =
          BindableProperty.Create(nameof(DetailImage), typeof(string), typeof(ListDetailCell), default(string));

        public static readonly BindableProperty RightTextProperty =
            BindableProperty.Create(nameof(RightText), typeof(string), typeof(ListDetailCell), default(string));

        public static readonly BindableProperty RightIconProperty =
            BindableProperty.Create(nameof(RightIcon), typeof(string), typeof(ListDetailCell), default(string));

        /// <summary>
        /// Only whether this list is non-empty is read here, to show the more icon; the action
        /// sheet itself reads the bound DynamicEntity's MoreActions instead.
        /// </summary>
        public static readonly BindableProperty MoreActionsProperty =
            BindableProperty.Create(nameof(MoreActions), typeof(List<MoreAction>), typeof(ListDetailCell), default(List<MoreAction>));

        /// <summary>
        /// Search term matched case-insensitively in all five text properties; changing it
        /// re-renders every text label, not just one.
        /// </summary>
        public static readonly BindableProperty HighlightTextProperty =
            BindableProperty.Create(nameof(HighlightText), typeof(string), typeof(ListDetailCell), default(string));

        /// <summary>
        /// Used only by the more-actions command to navigate and refresh; it must be set before an
        /// action with a URL is picked, or dereferencing it throws.
        /// </summary>
        public static readonly BindableProperty ParentPageViewModelProperty =
            BindableProperty.Create(nameof(ParentPageViewModel), typeof(DynamicListPageViewModel), typeof(ListDetailCell), default(DynamicListPageViewModel));
        #endregion

        #region Bindable Property Getters and Setters
        public string LeftText
        {
            get
            {
                return (string)GetValue(LeftTextProperty);
            }
            set
            {
                SetValue(LeftTextProperty, value);
            }
        }

        public string LeftIcon
        {
            get
            {
                return (string)GetValue(LeftIconProperty);
            }
            set
            {
                SetValue(LeftIconProperty, value);
            }
        }

        public string MajorText
        {
            get
            {
                return (string)GetValue(MajorTextProperty);
            }
            set
            {
                SetValue(MajorTextProperty, value);
            }
        }

        public string MinorText
        {
            get
            {
                return (string)GetValue(MinorTextProperty);
            }
            set
            {
                SetValue(MinorTextProperty, value);
            }
        }

        public string DetailText
        {
            get
            {
                return (string)GetValue(DetailTextProperty);
            }
            set
            {
                SetValue(DetailTextProperty, value);
            }
        }

        public string DetailImage
        {
            get
            {
                return (string)GetValue(DetailImageProperty);
            }
            set
            {
                SetValue(DetailImageProperty, value);
            }
        }

        public string RightText
        {
            get
            {
                return (string)GetValue(RightTextProperty);
            }
            set
            {
                SetValue(RightTextProperty, value);
            }
        }

        public string RightIcon
        {
            get
            {
                return (string)GetValue(RightIconProperty);
            }
            set
            {
                SetValue(RightIconProperty, value);
            }
        }

        public List<MoreAction> MoreActions
        {
            get
            {
                return (List<MoreAction>)GetValue(MoreActionsProperty);
            }
            set
            {
                SetValue(MoreActionsProperty, value);
            }
        }


        public string HighlightText
        {
            get
            {
                return (string)GetValue(HighlightTextProperty);
            }
            set
            {
                SetValue(HighlightTextProperty, value);
            }
        }

        public DynamicListPageViewModel ParentPageViewModel
        {
            get
            {
                return (DynamicListPageViewModel)GetValue(ParentPageViewModelProperty);
            }
            set
            {
                SetValue(ParentPageViewModelProperty, value);
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Created once in the constructor and afterwards only updated by the Set methods, never
        /// replaced.
        /// </summary>
        private readonly Label leftLabel, majorLabel, minorLabel, rightLabel, detailLabel;
        private readonly CachedImage leftIconImage, rightIconImage, moreImage, detailImage;
        /// <summary>
        /// Bound to the tap recognizer on moreImage.
        /// </summary>
        private readonly Command _moreCommand;
        /// <summary>
        /// Hosts detailImage and its loading spinner in one cell so both are shown or hidden
        /// together.
        /// </summary>
        private readonly Grid detailImageLayout;

        #endregion

        #region Protected Methods
        /// <summary>
        /// Splits text into alternating plain and highlighted spans by walking the match positions
        /// and tracking substringStart, the end of the text already emitted. Example: text "A
        /// road", highlight "road", matches [2]: a plain span "A " (length 2), a green span "road",
        /// substringStart becomes 6 and the remaining length of 0 adds nothing. Null or empty text
        /// or highlight yields a single uncoloured span.
        /// </summary>
        protected FormattedString GetStringWithHighlight(string text, string highlight)
        {
            FormattedString formattedString = new FormattedString(); //Assumes regular colors

            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(highlight))
            {
                formattedString.Spans.Add(new Span() { Text = text });
            }
            else
            {
                // Matches are found ignoring case, so each highlight span takes its text from the
                // original string and keeps its casing.
                List<int> indexOfContains = Util.AllIndexesOf(text, highlight, StringComparison.InvariantCultureIgnoreCase);
                int substringStart = 0;

                foreach (var index in indexOfContains)
                {
                    // For text "Main St" with highlight "main" and matches [0], this branch emits
                    // a green "Main" and moves substringStart to 4, and the tail below adds a
                    // plain " St".
                    if (substringStart == index) //Highlight begins the text; no normal text to precede it
                    {
                        int highlightLength = highlight.Count();
                        Span highlightSpan = new Span() { Text = text.Substring(index, highlightLength) };
                        highlightSpan.SetDynamicResource(Span.TextColorProperty, "PelnoTraGreen");
                        formattedString.Spans.Add(highlightSpan);
                        substringStart += highlightLength;
                    }
                    else //Some normal text to add that precedes highlighted text
                    {
                        int normalLength = index - substringStart;
                        formattedString.Spans.Add(new Span() { Text = text.Substring(substringStart, normalLength) });
                        substringStart += normalLength;

                        int highlightLength = highlight.Count();
                        Span highlightSpan = new Span() { Text = text.Substring(index, highlightLength) };
                        highlightSpan.SetDynamicResource(Span.TextColorProperty, "PelnoTraGreen");
                        formattedString.Spans.Add(highlightSpan);
                        substringStart += highlightLength;
                    }
                }

                // Whatever follows the last match, or the whole text when there were no matches,
                // goes into one final plain span.
                int remainingLength = text.Count() - substringStart;
                if (remainingLength > 0) //Some text remains that wasn't highlighted
                {
                    formattedString.Spans.Add(new Span() { Text = text.Substring(substringStart, remainingLength) });
                    substringStart += remainingLength;
                }
            }

            //In case the provided string is null, Span's Text property will default to null. Forms will crash if a Text is null, so need to convert.
            foreach (Span span in formattedString.Spans)
            {
                if (span.Text == null)
                    span.Text = "";
            }

            return formattedString;
        }

        /// <summary>
        /// Returns null when StrExistsConverter reports nothing to show, a plain string when there
        /// is exactly one span with the default colour, and the FormattedString otherwise, so
        /// unhighlighted text takes the simpler Text path.
        /// </summary>
        private object GetFormattedText(FormattedString formattedString)
        {
            if (StrExistsConverter.FormattedStringExists(formattedString))
            {
                return formattedString.Spans.Count == 1 && formattedString.Spans.First().ForegroundColor == Color.Default
                               ? (object)formattedString.ToString()
                               : formattedString;
            }

            return null;
        }

        /// <summary>
        /// Applies GetFormattedText's result to the label and ties visibility to it: any text shows
        /// the label, while null hides it and clears both Text and FormattedText so a reused label
        /// keeps no stale content.
        /// </summary>
        private void SetFormattedText(Label label, FormattedString formattedString)
        {
            object formattedText = GetFormattedText(formattedString);

            if (formattedText is string)
            {
                //Work around a Xamarin Forms bug that makes Label ColorProperty ignored on dynamic changes after the
                //Label has displayed text with a color once (or vice versa):
                // https://bugzilla.xamarin.com/index.cfm?page=bugreport.details&bugID=11308
                FontAttributes fontAttr = label.FontAttributes;
                Xamarin.Forms.Color color = label.TextColor;
                label.FontAttributes = FontAttributes.None;
                label.TextColor = Xamarin.Forms.Color.Default;
                label.FontAttributes = fontAttr;
                label.TextColor = color;

                label.Text = formattedText as string;
                label.IsVisible = true;
            }
            else if (formattedText is FormattedString)
            {
                label.FormattedText = formattedText as FormattedString;
                label.IsVisible = true;
            }
            else
            {
                label.IsVisible = false;
                label.Text = null;
                label.FormattedText = null;
            }
        }

        /// <summary>
        /// Each text setter re-reads the current HighlightText, so calling it after either its own
        /// property or the highlight changes is enough to refresh the label.
        /// </summary>
        private void SetLeftText()
        {
            SetFormattedText(leftLabel, GetStringWithHighlight(LeftText, HighlightText));
        }

        /// <summary>
        /// Icons ignore HighlightText; a blank name hides the image, but the source is still
        /// assigned.
        /// </summary>
        private void SetLeftIcon()
        {
            leftIconImage.Source = LeftIcon;
            leftIconImage.IsVisible = !string.IsNullOrWhiteSpace(LeftIcon);
        }

        private void SetMajorText()
        {
            SetFormattedText(majorLabel, GetStringWithHighlight(MajorText, HighlightText));
        }

        private void SetMinorText()
        {
            SetFormattedText(minorLabel, GetStringWithHighlight(MinorText, HighlightText));
        }

        private void SetDetailText()
        {
            SetFormattedText(detailLabel, GetStringWithHighlight(DetailText, HighlightText));
        }

        /// <summary>
        /// Visibility is set on detailImageLayout rather than on the image, collapsing the 150-unit
        /// area when there is no picture.
        /// </summary>
        private void SetDetailImage()
        {
            detailImage.Source = DetailImage;
            detailImageLayout.IsVisible = !string.IsNullOrWhiteSpace(DetailImage);
        }

        private void SetRightText()
        {
            SetFormattedText(rightLabel, GetStringWithHighlight(RightText, HighlightText));
        }

        private void SetRightIcon()
        {
            rightIconImage.Source = RightIcon;
            rightIconImage.IsVisible = !string.IsNullOrWhiteSpace(RightIcon);
        }

        /// <summary>
        /// Only toggles the icon; the actions themselves are read from the binding context when the
        /// icon is tapped.
        /// </summary>
        private void SetMoreActions()
        {
            moreImage.IsVisible = MoreActions != null && MoreActions.Count > 0;
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// The checks are independent ifs, so only the view tied to the changed property is
        /// rebuilt; HighlightText is the one property that fans out to all five text labels,
        /// because every text setter depends on it.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == LeftTextProperty.PropertyName)
            {
                SetLeftText();
            }
            if (propertyName == LeftIconProperty.PropertyName)
            {
                SetLeftIcon();
            }
            if (propertyName == MajorTextProperty.PropertyName)
            {
                SetMajorText();
            }
            if (propertyName == MinorTextProperty.PropertyName)
            {
                SetMinorText();
            }
            if (propertyName == DetailTextProperty.PropertyName)
            {
                SetDetailText();
            }
            if (propertyName == DetailImageProperty.PropertyName)
            {
                SetDetailImage();
            }
            if (propertyName == RightTextProperty.PropertyName)
            {
                SetRightText();
            }
            if (propertyName == RightIconProperty.PropertyName)
            {
                SetRightIcon();
            }
            if (propertyName == MoreActionsProperty.PropertyName)
            {
                SetMoreActions();
            }
            if (propertyName == HighlightTextProperty.PropertyName)
            {
                SetLeftText();
                SetMajorText();
                SetMinorText();
                SetDetailText();
                SetRightText();
            }
        }

        /// <summary>
        /// When a reused cell is passed into a table delegate, it's BindingContext will not be set until there's an explicit 
        /// call to SetValue. As such, we need to re-set all the labels in OnBindingContextChanged because some cells can be 
        /// reused for other cells with different BindingContexts and subsequently need to have their labels refreshed.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // The image sources are refreshed before the base call propagates the new context, and
            // the text labels and more icon after it.
            SetLeftIcon();
            SetRightIcon();
            SetDetailImage();

            base.OnBindingContextChanged();

            SetLeftText();
            SetMajorText();
            SetMinorText();
            SetDetailText();
            SetRightText();
            SetMoreActions();
        }
        #endregion

        /// <summary>
        /// Builds every child view, the more command and the layout, then runs all Set methods once
        /// so each view's source, text and visibility reflect the current property values before
        /// the layout becomes Content.
        /// </summary>
        public ListDetailCell()
        {
            leftLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromRgb(70, 70, 70),
                FontSize = 17,
                LineBreakMode = LineBreakMode.NoWrap
            };
            leftLabel.SetDynamicResource(Label.TextColorProperty, "TertiaryTextColor");

            leftIconImage = new CachedImage()
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 32,
                HeightRequest = 32
            };

            rightLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 17,
                LineBreakMode = LineBreakMode.NoWrap
            };

            rightIconImage = new CachedImage()
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 32,
                HeightRequest = 32
            };

            // The whole tap runs inside an IsActionHandler scope, which is disposed once the
            // awaited main-thread work finishes.
            _moreCommand = new Command(async obj =>
            {
                using (new IsActionHandler(this, true))
                {
                    await Util.BeginInvokeOnMainThreadAsync(async () =>
                    {
                        // The actions come from the binding context, so a cell whose context is
                        // not a DynamicEntity, or has no actions, does nothing on tap.
                        if (BindingContext is DynamicEntity dynamicEntity)
                        {
                            if (dynamicEntity?.MoreActions == null || dynamicEntity.MoreActions.Count == 0)
                                return;

                            // Action names become the sheet's buttons and the lookup key for the
                            // chosen one, so two actions sharing a name make Add throw.
                            Dictionary<string, MoreAction> actions = new Dictionary<string, MoreAction>(); //Key = action name; Value = action object

                            foreach (MoreAction action in dynamicEntity.MoreActions)
                            {
                                actions.Add(action.Name, action);
                            }

                            string cancelText = "Cancel";
                            // Shows the sheet on the application's main page with a title, the
                            // cancel button and no destructive button.
                            string actionName = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("More options", cancelText, null, actions.Keys.ToArray());

                            // A null result or the cancel text means no action was chosen.
                            if (actionName != null && actionName != cancelText)
                            {
                                // The chosen name came from actions.Keys, so the lookup finds the
                                // matching action.
                                actions.TryGetValue(actionName, out MoreAction moreAction);

                                // An action without a URL is accepted but nothing runs.
                                if (moreAction.URL != null)
                                {
                                    var result = await ParentPageViewModel.NavigateToUrl(moreAction.URL);

                                    //This is a pretty barebones solution but works if we get a 200 Success response with an applicable error code.
                                    if (result?.Error?.ID == ErrorType.UNKNOWN)
                                    {
                                        ParentPageViewModel.RefreshAsync(true, false, false, true, false);
                                    }
                                }
                            }
                        }
                    });
                }
            });

            moreImage = new CachedImage
            {
                WidthRequest = 32,
                GestureRecognizers = { new TapGestureRecognizer { Command = _moreCommand } },
            };

            // Only iOS and Android get an icon file; on any other platform moreImage has no
            // source.
            if (Device.RuntimePlatform == Device.iOS)
            {
                moreImage.Source = "ic_more_vert_36pt.png";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                moreImage.Source = "ic_more_vert_black_36dp.png";
            }

            majorLabel = new Label()
            {
                FontSize = 17,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap
            };

            minorLabel = new Label()
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            minorLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

            detailLabel = new Label()
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            detailLabel.SetDynamicResource(Label.TextColorProperty, "TertiaryTextColor");

            // One star row and one star column, so the image and the spinner both added at (0,0)
            // overlap and fill the 150-unit height.
            detailImageLayout = new Grid()
            {
                HeightRequest = 150,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },

                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
            };

            detailImage = new CachedImage()
            {
                VerticalOptions = LayoutOptions.Center,
            };

            // Its binding context is detailImage itself, so IsRunning follows the image's
            // IsLoading and the spinner shows only while the picture loads; InputTransparent lets
            // taps pass through to the image.
            ActivityIndicator detailImageActivityIndicator = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 64,
                WidthRequest = 64,
                Color = Color.Black,
                BindingContext = detailImage,
                InputTransparent = true
            };
            detailImageActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");

            detailImageLayout.Children.Add(detailImage, 0, 0);
            detailImageLayout.Children.Add(detailImageActivityIndicator, 0, 0);

            // Each view is both added to Children and assigned to a named slot property of
            // ListDetailCellLayout, with a minimum row height of 45.
            ListDetailCellLayout grid = new ListDetailCellLayout
            {
                MinimumHeight = 45,

                Children = {
                                {leftIconImage},
                                {leftLabel },
                                {majorLabel },
                                {minorLabel },
                                {detailLabel },
                                {detailImageLayout },
                                {rightLabel },
                                {rightIconImage },
                                {moreImage },
                            },
                Left = leftIconImage,
                LeftMid = leftLabel,
                MidTop = majorLabel,
                MidBot = minorLabel,
                Bottom = detailLabel,
                Basement = detailImageLayout,
                RightMid = rightLabel,
                Right = rightIconImage,
                More = moreImage
            };

            SetLeftText();
            SetLeftIcon();
            SetMajorText();
            SetMinorText();
            SetRightText();
            SetRightIcon();
            SetMoreActions();
            SetDetailText();
            SetDetailImage();

            Content = grid;
        }
    }
}
