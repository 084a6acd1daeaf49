/*
 * Builds a Grid of templated views. Any change to ItemsSource, ItemTemplate or NoOfColumns clears
 * every child and lays out the items again. Each view is bound to its item and gets a tap
 * recognizer that reports both the view and the item.
 */
using System.Collections;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// A grid that makes one view per item of ItemsSource from ItemTemplate, row by row in
    /// NoOfColumns columns; a tap on a view raises SelectedItemChanged with its item.
    /// </summary>
    public class RepeaterView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView), null, propertyChanged: Repopulate);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView), null, propertyChanged: Repopulate);

        public static readonly BindableProperty NoOfColumnsProperty =
            BindableProperty.Create(nameof(NoOfColumns), typeof(int), typeof(RepeaterView), 1, propertyChanged: Repopulate);

        public event SelectedItemEventHandler SelectedItemChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int NoOfColumns
        {
            get => (int)GetValue(NoOfColumnsProperty);
            set => SetValue(NoOfColumnsProperty, value);
        }

        static void Repopulate(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = (RepeaterView)bindable;

            // Only assigning one of the three properties triggers this. Adding to or removing from
            // the same collection leaves the grid as it was.
            repeater.Children.Clear();

            if (repeater.ItemsSource == null || repeater.ItemTemplate == null)
                return;

            int index = 0;

            foreach (object item in repeater.ItemsSource)
            {
                // The template must produce a View; a template whose root is a cell fails this
                // cast.
                var view = (View)repeater.ItemTemplate.CreateContent();
                view.BindingContext = item;

                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => repeater.SelectedItemChanged?.Invoke(repeater, new SelectionTapItemEventArgs(view, item));
                view.GestureRecognizers.Add(tap);

                // Items fill each row from left to right: with NoOfColumns 3, the item at index 4
                // goes to column 1, row 1. NoOfColumns must be at least 1, since 0 divides by zero
                // here.
                repeater.Children.Add(view, index % repeater.NoOfColumns, index / repeater.NoOfColumns);
                index++;
            }
        }
    }
}
