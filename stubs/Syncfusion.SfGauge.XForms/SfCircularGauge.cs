// Stand-in for Syncfusion's SfCircularGauge (Syncfusion.SfGauge.XForms), which no registry serves
// here. Nothing draws it: ToString gives its header, scale end and needle value.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public class SfCircularGauge : View
    {
        public SfCircularGauge()
        {
            Headers = new GaugeItems<Header>(this);
            Scales = new GaugeItems<Scale>(this);
        }

        public ObservableCollection<Header> Headers { get; }

        public ObservableCollection<Scale> Scales { get; }

        protected override void OnBindingContextChanged()
        {
            // A scale that gets the context this way runs its own override, which passes it on to
            // its pointers and ranges, and each range passes it to its gradient stops.
            base.OnBindingContextChanged();
            ((GaugeItems<Header>)Headers).HandDownBindingContext();
            ((GaugeItems<Scale>)Scales).HandDownBindingContext();
        }

        /// <summary>For example "# Gestiones: 3 de 10".</summary>
        public override string ToString()
        {
            // Only the first header, scale and pointer are read, so with none of them the text is
            // ": 0 de 0", and InvariantCulture writes a value such as 2.5 with a dot under any
            // culture.
            var header = Headers.FirstOrDefault()?.Text ?? "";
            var scale = Scales.FirstOrDefault();
            var pointer = scale?.Pointers.FirstOrDefault();
            var value = pointer == null ? 0 : pointer.Value;
            var end = scale == null ? 0 : scale.EndValue;
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1} de {2}", header, value, end);
        }
    }

    public enum HeaderPosition
    {
        Start
    }

    public class Header : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(Header), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color ForegroundColor { get; set; } = Color.Default;

        public HeaderPosition VerticalHeaderPosition { get; set; }
    }

    public class Scale : BindableObject
    {
        public static readonly BindableProperty StartValueProperty = BindableProperty.Create(
            nameof(StartValue), typeof(double), typeof(Scale), 0.0);

        public static readonly BindableProperty EndValueProperty = BindableProperty.Create(
            nameof(EndValue), typeof(double), typeof(Scale), 100.0);

        public Scale()
        {
            Pointers = new GaugeItems<Pointer>(this);
            Ranges = new GaugeItems<Range>(this);
        }

        public double StartValue
        {
            get => (double)GetValue(StartValueProperty);
            set => SetValue(StartValueProperty, value);
        }

        public double EndValue
        {
            get => (double)GetValue(EndValueProperty);
            set => SetValue(EndValueProperty, value);
        }

        public double LabelFontSize { get; set; }

        public bool ShowRim { get; set; }

        public double LabelOffset { get; set; }

        public bool EnableAutoInterval { get; set; }

        public double RimThickness { get; set; }

        public int MinorTicksPerInterval { get; set; }

        public ObservableCollection<Pointer> Pointers { get; }

        public ObservableCollection<Range> Ranges { get; }

        public TickSettings MajorTickSettings { get; set; } = new TickSettings();

        public TickSettings MinorTickSettings { get; set; } = new TickSettings();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ((GaugeItems<Pointer>)Pointers).HandDownBindingContext();
            ((GaugeItems<Range>)Ranges).HandDownBindingContext();
        }
    }

    public class Pointer : BindableObject
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(double), typeof(Pointer), 0.0);

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }

    public class NeedlePointer : Pointer
    {
    }

    public class TickSettings
    {
        public double Thickness { get; set; }

        public double EndOffset { get; set; }

        public double StartOffset { get; set; }

        public double Length { get; set; }
    }

    public class Range : BindableObject
    {
        public static readonly BindableProperty StartValueProperty = BindableProperty.Create(
            nameof(StartValue), typeof(double), typeof(Range), 0.0);

        public static readonly BindableProperty EndValueProperty = BindableProperty.Create(
            nameof(EndValue), typeof(double), typeof(Range), 0.0);

        public Range()
        {
            GradientStops = new GaugeItems<GaugeGradientStop>(this);
        }

        public double StartValue
        {
            get => (double)GetValue(StartValueProperty);
            set => SetValue(StartValueProperty, value);
        }

        public double EndValue
        {
            get => (double)GetValue(EndValueProperty);
            set => SetValue(EndValueProperty, value);
        }

        public double Thickness { get; set; }

        public double Offset { get; set; }

        public ObservableCollection<GaugeGradientStop> GradientStops { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ((GaugeItems<GaugeGradientStop>)GradientStops).HandDownBindingContext();
        }
    }

    public class GaugeGradientStop : BindableObject
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(double), typeof(GaugeGradientStop), 0.0);

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Color Color { get; set; } = Color.Default;
    }

    /// <summary>
    /// The gauge's parts live outside the visual tree: each collection hands its owner's
    /// binding context to its items, including those added later.
    /// </summary>
    class GaugeItems<T> : ObservableCollection<T> where T : BindableObject
    {
        readonly BindableObject owner;

        public GaugeItems(BindableObject owner)
        {
            this.owner = owner;
        }

        public void HandDownBindingContext()
        {
            foreach (var item in this)
            {
                // SetInheritedBindingContext leaves alone an item whose BindingContext was set
                // directly, so such a part keeps its own.
                BindableObject.SetInheritedBindingContext(item, owner.BindingContext);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            // An item added after the owner's context is set gets that context at once, so a
            // pointer added later still binds.
            BindableObject.SetInheritedBindingContext(item, owner.BindingContext);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            BindableObject.SetInheritedBindingContext(item, owner.BindingContext);
        }
    }
}
