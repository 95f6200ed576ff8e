using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views {

    public partial class DatosClienteView : CarouselPage {

        private object LoadDataTemplate() {
            INameScope nameScope = new NameScope();
            var gridPrincipal = new Grid();

            // The negative spacing pulls the rows slightly together so the label and value rows
            // sit tighter than with zero spacing.
            gridPrincipal.RowSpacing = (-2.00);
            RowDefinition gridRowDefinition;
            gridRowDefinition = new RowDefinition();
            // The first two rows are fixed at 30 so the number row and the description heading
            // keep the same height on every card; the third row grows with the description text.
            gridRowDefinition.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30");
            gridPrincipal.RowDefinitions.Add(gridRowDefinition);
            gridRowDefinition = new RowDefinition();
            gridRowDefinition.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30");
            gridPrincipal.RowDefinitions.Add(gridRowDefinition);
            gridRowDefinition = new RowDefinition();
            gridRowDefinition.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            gridPrincipal.RowDefinitions.Add(gridRowDefinition);
            var gridColumnDefinition = new ColumnDefinition();
            gridColumnDefinition.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            gridPrincipal.ColumnDefinitions.Add(gridColumnDefinition);
            gridColumnDefinition = new ColumnDefinition();
            // The second column takes the remaining width after the heading column sizes to its
            // text; as the only star column, "2*" behaves the same as "*".
            gridColumnDefinition.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2*");
            gridPrincipal.ColumnDefinitions.Add(gridColumnDefinition);
            var label = new Label();
            label.Text = "# Teléfono:";
            label.SetValue(Grid.RowProperty, 0);
            label.SetValue(Grid.ColumnProperty, 0);
            label.FontAttributes = new FontAttributesConverter().ConvertFromInvariantString("Bold") is var _converterResult1 ? (FontAttributes)_converterResult1 : default(FontAttributes);
            gridPrincipal.Children.Add(label);
            var stackLayout = new StackLayout();
            stackLayout.SetValue(Grid.RowProperty, 0);
            stackLayout.SetValue(Grid.ColumnProperty, 1);
            stackLayout.Orientation = StackOrientation.Horizontal;
            stackLayout.Spacing = 10;
            var label1 = new Label();
            var source = new Xamarin.Forms.Xaml.BindingExtension();
            source.Path = "NUMERO_TELEFONO";
            var bindingBase = ((IMarkupExtension<BindingBase>)source).ProvideValue(null);
            label1.SetBinding(Label.TextProperty, bindingBase);
            label1.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("Start") is var _converterResult2 ? (TextAlignment)_converterResult2 : default(TextAlignment);
            stackLayout.Children.Add(label1);
            // The name is registered in this cell's own scope, so each generated cell holds its
            // own "lblTlf" and repeated cells do not clash over one name.
            nameScope.RegisterName("lblTlf", label1);
            // A StyleId set elsewhere is kept; the name is only a fallback.
            if (label1.StyleId == null)
                label1.StyleId = "lblTlf";
            var imageButton = new ImageButton();
            imageButton.Source = new ImageSourceConverter().ConvertFromInvariantString("phone.png") is var _converterResult3 ? (ImageSource)_converterResult3 : default(ImageSource);
            imageButton.BackgroundColor = Color.Transparent;
            imageButton.BorderColor = Color.Transparent;
            // The small fixed size keeps the call icon from making the 30-high number row taller.
            imageButton.WidthRequest = 16.00;
            imageButton.HeightRequest = 25.00;
            var source1 = new Xamarin.Forms.Xaml.BindingExtension();
            source1.Path = ".";
            var bindingBase1 = ((IMarkupExtension<BindingBase>)source1).ProvideValue(null);
            // The whole bound item becomes the command parameter, so the click handler receives
            // the phone record and not only its number.
            imageButton.SetBinding(ImageButton.CommandParameterProperty, bindingBase1);
            imageButton.Clicked += ButtonTlf_OnClicked;
            imageButton.HorizontalOptions = LayoutOptions.End;
            stackLayout.Children.Add(imageButton);
            nameScope.RegisterName("ButtonTlf", imageButton);
            if (imageButton.StyleId == null)
                imageButton.StyleId = "ButtonTlf";
            gridPrincipal.Children.Add(stackLayout);
            var label3 = new Label();
            label3.Text = "Descripción:";
            label3.SetValue(Grid.RowProperty, 1);
            label3.SetValue(Grid.ColumnProperty, 0);
            label3.FontAttributes = new FontAttributesConverter().ConvertFromInvariantString("Bold") is var _converterResult4 ? (FontAttributes)_converterResult4 : default(FontAttributes);
            gridPrincipal.Children.Add(label3);
            var label4 = new Label();
            label4.SetValue(Grid.RowProperty, 2);
            label4.SetValue(Grid.ColumnProperty, 0);
            var source2 = new Xamarin.Forms.Xaml.BindingExtension();
            source2.Path = "DESCRIPCION";
            var bindingBase2 = ((IMarkupExtension<BindingBase>)source2).ProvideValue(null);
            label4.SetBinding(Label.TextProperty, bindingBase2);
            // The description spans both columns so long text uses the full card width instead of
            // staying under the heading column.
            label4.SetValue(Grid.ColumnSpanProperty, 2);
            label4.HorizontalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("Start") is var _converterResult5 ? (TextAlignment)_converterResult5 : default(TextAlignment);
            gridPrincipal.Children.Add(label4);
            var stackPrincipal = new StackLayout();
            // Negative spacing likewise tightens the stack holding the grid.
            stackPrincipal.Spacing = (-1.00);
            stackPrincipal.Children.Add(gridPrincipal);
            var frame = new Frame();
            frame.CornerRadius = 5;
            frame.Margin = new Thickness(5, 5, 5, 5);
            frame.BackgroundColor = Color.White;
            frame.Content = stackPrincipal;
            var viewCell = new ViewCell();
            viewCell.View = frame;
            // The scope is attached to the cell so that names registered above resolve within this
            // cell only.
            NameScope.SetNameScope(viewCell, nameScope);
            return viewCell;
        }

        private object LoadDataTemplateDIRECCIONES() {
            var gridPrincipal = new Grid();

            gridPrincipal.RowSpacing = (-2.00);
            var gridRowDefinition = new RowDefinition();
            gridRowDefinition.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            gridPrincipal.RowDefinitions.Add(gridRowDefinition);
            var gridColumnDefinition = new ColumnDefinition();
            gridColumnDefinition.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
            gridPrincipal.ColumnDefinitions.Add(gridColumnDefinition);
            var cachedImage = new FFImageLoading.Forms.CachedImage();
            var source = new Xamarin.Forms.Xaml.BindingExtension();
            // The path "." binds each item itself as the picture source, so the list items must be
            // values that FFImageLoading can turn into an image source.
            source.Path = ".";
            var bindingBase = ((IMarkupExtension<BindingBase>)source).ProvideValue(null);
            cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, bindingBase);
            cachedImage.LoadingPlaceholder = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loading.gif") is var _converterResult1 ? (ImageSource)_converterResult1 : default(ImageSource);
            cachedImage.ErrorPlaceholder = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("empty.png") is var _converterResult2 ? (ImageSource)_converterResult2 : default(ImageSource);
            // 43200000000000 ticks at 100 ns each is 4,320,000 seconds, so cached pictures are
            // kept for 50 days before they are fetched again.
            cachedImage.CacheDuration = new TimeSpan(43200000000000);
            cachedImage.RetryCount = 3;
            // RetryDelay is in milliseconds, so a failed picture is tried again up to 3 times, 600
            // ms apart, before the error placeholder takes its place.
            cachedImage.RetryDelay = 600;
            // Decoding at the 200 by 250 view size keeps large camera pictures from being held in
            // memory at full resolution across the carousel.
            cachedImage.DownsampleToViewSize = true;
            cachedImage.HeightRequest = 250.00;
            cachedImage.WidthRequest = 200.00;
            gridPrincipal.Children.Add(cachedImage);
            var stackPrincipal = new StackLayout();
            stackPrincipal.Spacing = (-1.00);
            stackPrincipal.Children.Add(gridPrincipal);
            var frame = new Frame();
            frame.CornerRadius = 5;
            frame.Margin = new Thickness(5, 5, 5, 5);
            // A transparent frame, unlike the white phone cards, leaves only the picture visible.
            frame.BackgroundColor = Color.Transparent;
            frame.Content = stackPrincipal;
            var viewCell = new ViewCell();
            viewCell.View = frame;
            // Nothing is registered by name in this template, but the cell still gets its own
            // empty scope like the phone cards.
            NameScope.SetNameScope(viewCell, new NameScope());
            return viewCell;
        }
    }
}
