/*
 * Builds this carousel page's list row templates in code and binds the page to a fresh view model.
 * The constructor loads the XAML, sets the item templates of the last visits, phones and photos
 * lists, then creates the view model and binds it. Each time the page appears it creates and binds
 * yet another view model, so the lists rebind to that new instance.
 */
using VelroTia.ViewModels;
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatosClienteView : CarouselPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so state held by the previous view model instance is not
            // carried over.
            DatosClienteViewModel = new DatosClientesViewModel();
            BindingContext = DatosClienteViewModel;
        }
        public DatosClienteView()
        {
           
            InitializeComponent();
            // Must follow InitializeComponent, since the list view fields it assigns are created
            // while the XAML loads.
            AsignaPlantillas();
            DatosClienteViewModel = new DatosClientesViewModel();
            BindingContext = DatosClienteViewModel;
            
        }

        /// <summary>
        /// Every constructor ends here, so the last visits, phones and photos lists use the same
        /// row templates whichever data the page was opened with.
        /// </summary>
        private void AsignaPlantillas()
        {
            UltimasGestionesListView.ItemTemplate = UltimasGestionesTemplate();
            TelefonosListView.ItemTemplate = new DataTemplate(LoadDataTemplateTelefonos);
            ListViewImagenes.ItemTemplate = new DataTemplate(LoadDataTemplateImagenes);
        }

        private DataTemplate UltimasGestionesTemplate()
        {
            // The factory runs once per created cell, so each row gets its own grid, labels and
            // bindings, bound to that row's item.
            return new DataTemplate(() =>
            {
                // Negative spacing makes adjacent rows overlap by two units, packing the lines
                // tightly.
                var grid = new Grid { RowSpacing = -2 };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths of 1 and 2 give the caption column one third of the row width and
                // the value column two thirds.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                grid.Children.Add(new Label { Text = "Fecha Gestión:" }, 0, 0);
                grid.Children.Add(new Label { Text = "Tipo Gestión:" }, 0, 1);
                grid.Children.Add(new Label { Text = "Gestor:" }, 0, 2);
                grid.Children.Add(new Label { Text = "Cod Factura:" }, 0, 3);
                grid.Children.Add(new Label { Text = "Observaciones:" }, 0, 4);

                // Creates a value label bound to a property of the row item; a null format shows
                // the value as its plain text.
                Func<string, string, Label> valor = (path, format) =>
                {
                    var label = new Label { HorizontalTextAlignment = TextAlignment.Start };
                    label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
                    return label;
                };

                // Shows the date as two-digit day, abbreviated month name and four-digit year.
                grid.Children.Add(valor("FECHA_GESTION", "{0:dd-MMM-yyyy}"), 1, 0);
                grid.Children.Add(valor("TIPO_GESTION", null), 1, 1);
                grid.Children.Add(valor("COBRADOR", null), 1, 2);
                grid.Children.Add(valor("FACTURA", null), 1, 3);
                // The observations text goes in the row below its caption and spans both columns,
                // so long text gets the full width.
                var observaciones = valor("OBSERVACIONES", null);
                Grid.SetColumnSpan(observaciones, 2);
                grid.Children.Add(observaciones, 0, 5);

                var stack = new StackLayout { Spacing = -1 };
                stack.Children.Add(grid);

                var frame = new Frame
                {
                    CornerRadius = 5,
                    Margin = new Thickness(5),
                    BackgroundColor = Color.White,
                    Content = stack
                };

                return new ViewCell { View = frame };
            });
        }
    }
}
