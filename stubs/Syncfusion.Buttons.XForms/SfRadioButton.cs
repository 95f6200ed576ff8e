// Stand-in for Syncfusion's SfRadioButton and SfRadioGroup (Syncfusion.Buttons.XForms), which no
// registry serves here. The button is a Xamarin.Forms RadioButton; the group keeps one checked.
using System;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    public class SfRadioButton : RadioButton
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(SfRadioButton), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfRadioButton)bindable).Content = newValue);

        /// <summary>
        /// This is only stored and no drawing uses it or UncheckedColor, unlike Syncfusion, which
        /// colours the button's circle by state.
        /// </summary>
        public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(
            nameof(CheckedColor), typeof(Color), typeof(SfRadioButton), Color.Default);

        public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(
            nameof(UncheckedColor), typeof(Color), typeof(SfRadioButton), Color.Default);

        public SfRadioButton()
        {
            CheckedChanged += (sender, e) => StateChanged?.Invoke(this, new StateChangedEventArgs(e.Value));
        }

        /// <summary>Raised whenever IsChecked changes.</summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>The button's text, shown as its Content.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color CheckedColor
        {
            get => (Color)GetValue(CheckedColorProperty);
            set => SetValue(CheckedColorProperty, value);
        }

        public Color UncheckedColor
        {
            get => (Color)GetValue(UncheckedColorProperty);
            set => SetValue(UncheckedColorProperty, value);
        }
    }

    /// <summary>A stack of SfRadioButtons of which at most one is checked.</summary>
    public class SfRadioGroup : StackLayout
    {
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is SfRadioButton button)
            {
                button.CheckedChanged += OnButtonCheckedChanged;
                if (button.IsChecked)
                {
                    UncheckOthers(button);
                }
            }
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            base.OnChildRemoved(child, oldLogicalIndex);
            if (child is SfRadioButton button)
            {
                button.CheckedChanged -= OnButtonCheckedChanged;
            }
        }

        void OnButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                UncheckOthers((SfRadioButton)sender);
            }
        }

        void UncheckOthers(SfRadioButton checkedButton)
        {
            foreach (var button in Children.OfType<SfRadioButton>().Where(b => b != checkedButton))
            {
                button.IsChecked = false;
            }
        }
    }
}
