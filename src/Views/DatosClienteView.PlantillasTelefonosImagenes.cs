/*
 * Builds two list-row templates in code. The phone row shows a bound number with a call button and
 * a bound description, and the image row shows a cached picture bound to the item itself. Both
 * nest a Grid inside a StackLayout inside a white or transparent Frame, wrapped in a ViewCell.
 * Each method takes no arguments and returns object, the shape a DataTemplate factory uses, and
 * builds a new cell on every call. The phone button sends taps to ButtonTlf_OnClicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VelroTia.Views {

    public partial class DatosClienteView : CarouselPage {

        /// <summary>
        /// Builds a phone card with three rows: 30, 30 and auto height. Row 0 holds the caption and
        /// the number with its button, row 1 holds the "Descripción:" caption, and row 2 holds the
        /// description text.
        /// </summary>
        private object LoadDataTemplateTelefonos() {
            // A new scope is made for each cell, so the names lblTlf and ButtonTlf are registered
            // once per row and never shared between rows.
            INameScope nameScope = new NameScope();
            var gridPrincipal = new Grid();

            // A negative spacing pulls the rows 2 units into each other, which tightens the card
            // vertically.
            gridPrincipal.RowSpacing = -2;
            RowDefinition gridRowDefinition;
            gridRowDefinition = new RowDefinition();
            gridRowDefinition.Height = new GridLength(30);
            gridPrincipal.RowDefinitions.Add(gridRowDefinition);
            gridRowDefinition = new RowDefinition();
            gridRowDefinition.Height = new GridLength(30);
            gridPrincipal.RowDefinitions.Add(gridRowDefinition);
            gridRowDefinition = new RowDefinition();
            gridRowDefinition.Height = GridLength.Auto;
            gridPrincipal.RowDefinitions.Add(gridRowDefinition);
            var gridColumnDefinition = new ColumnDefinition();
            gridColumnDefinition.Width = GridLength.Auto;
            gridPrincipal.ColumnDefinitions.Add(gridColumnDefinition);
            gridColumnDefinition = new ColumnDefinition();
            // This is the only star column, so it takes all the width the auto caption column
            // leaves; the factor 2 only matters beside other star columns.
            gridColumnDefinition.Width = new GridLength(2, GridUnitType.Star);
            gridPrincipal.ColumnDefinitions.Add(gridColumnDefinition);
            var label = new Label();
            label.Text = "# Teléfono:";
            label.SetValue(Grid.RowProperty, 0);
            label.SetValue(Grid.ColumnProperty, 0);
            label.FontAttributes = FontAttributes.Bold;
            gridPrincipal.Children.Add(label);
            var stackLayout = new StackLayout();
            stackLayout.SetValue(Grid.RowProperty, 0);
            stackLayout.SetValue(Grid.ColumnProperty, 1);
            stackLayout.Orientation = StackOrientation.Horizontal;
            stackLayout.Spacing = 10;
            var label1 = new Label();
            // Paths resolve against the row's BindingContext, so each item is expected to expose
            // NUMERO_TELEFONO and DESCRIPCION.
            label1.SetBinding(Label.TextProperty, "NUMERO_TELEFONO");
            label1.HorizontalTextAlignment = TextAlignment.Start;
            stackLayout.Children.Add(label1);
            nameScope.RegisterName("lblTlf", label1);
            label1.StyleId = "lblTlf";
            var imageButton = new ImageButton();
            imageButton.Source = "phone.png";
            imageButton.BackgroundColor = Color.Transparent;
            imageButton.BorderColor = Color.Transparent;
            imageButton.WidthRequest = 16;
            imageButton.HeightRequest = 25;
            // The "." path makes the CommandParameter the whole row item rather than one of its
            // properties.
            imageButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            // The handler is attached directly to each newly built button, so every cell instance
            // subscribes once.
            imageButton.Clicked += ButtonTlf_OnClicked;
            imageButton.HorizontalOptions = LayoutOptions.End;
            stackLayout.Children.Add(imageButton);
            nameScope.RegisterName("ButtonTlf", imageButton);
            imageButton.StyleId = "ButtonTlf";
            gridPrincipal.Children.Add(stackLayout);
            var label3 = new Label();
            label3.Text = "Descripción:";
            label3.SetValue(Grid.RowProperty, 1);
            label3.SetValue(Grid.ColumnProperty, 0);
            label3.FontAttributes = FontAttributes.Bold;
            gridPrincipal.Children.Add(label3);
            var label4 = new Label();
            label4.SetValue(Grid.RowProperty, 2);
            label4.SetValue(Grid.ColumnProperty, 0);
            label4.SetBinding(Label.TextProperty, "DESCRIPCION");
            // Spanning both columns lets a long description use the full card width under the
            // captions.
            label4.SetValue(Grid.ColumnSpanProperty, 2);
            label4.HorizontalTextAlignment = TextAlignment.Start;
            gridPrincipal.Children.Add(label4);
            var stackPrincipal = new StackLayout();
            stackPrincipal.Spacing = -1;
            stackPrincipal.Children.Add(gridPrincipal);
            var frame = new Frame();
            frame.CornerRadius = 5;
            frame.Margin = new Thickness(5, 5, 5, 5);
            frame.BackgroundColor = Color.White;
            frame.Content = stackPrincipal;
            var viewCell = new ViewCell();
            viewCell.View = frame;
            // The scope is attached to the cell so that name lookups inside this cell's tree find
            // the registered elements.
            NameScope.SetNameScope(viewCell, nameScope);
            return viewCell;
        }

        /// <summary>
        /// Builds an image card with one auto row and one star column. The row item itself is the
        /// image source.
        /// </summary>
        private object LoadDataTemplateImagenes() {
            var gridPrincipal = new Grid();

            gridPrincipal.RowSpacing = -2;
            var gridRowDefinition = new RowDefinition();
            gridRowDefinition.Height = GridLength.Auto;
            gridPrincipal.RowDefinitions.Add(gridRowDefinition);
            var gridColumnDefinition = new ColumnDefinition();
            gridColumnDefinition.Width = GridLength.Star;
            gridPrincipal.ColumnDefinitions.Add(gridColumnDefinition);
            var cachedImage = new FFImageLoading.Forms.CachedImage();
            cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, ".");
            cachedImage.LoadingPlaceholder = "loading.gif";
            cachedImage.ErrorPlaceholder = "empty.png";
            // Cached pictures are kept for 50 days before they are fetched again.
            cachedImage.CacheDuration = TimeSpan.FromDays(50);
            // A failed load is tried three more times with a 600 ms pause between tries, and
            // empty.png is shown if all tries fail.
            cachedImage.RetryCount = 3;
            cachedImage.RetryDelay = 600;
            // The image is decoded at the requested 200 by 250 size instead of its full
            // resolution.
            cachedImage.DownsampleToViewSize = true;
            cachedImage.HeightRequest = 250;
            cachedImage.WidthRequest = 200;
            gridPrincipal.Children.Add(cachedImage);
            var stackPrincipal = new StackLayout();
            stackPrincipal.Spacing = -1;
            stackPrincipal.Children.Add(gridPrincipal);
            var frame = new Frame();
            frame.CornerRadius = 5;
            frame.Margin = new Thickness(5, 5, 5, 5);
            // Unlike the white phone card, this frame is transparent, so the picture sits on the
            // page background.
            frame.BackgroundColor = Color.Transparent;
            frame.Content = stackPrincipal;
            var viewCell = new ViewCell();
            viewCell.View = frame;
            // An empty scope is attached because this cell registers no named elements.
            NameScope.SetNameScope(viewCell, new NameScope());
            return viewCell;
        }
    }
}
