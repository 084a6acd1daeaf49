using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// A row that can be dragged onto another row of its DraggableListView, which then moves the
    /// dragged item to the target's place.
    /// </summary>
    public class DraggableViewCell : ViewCell
    {
        const string DraggedItem = "DraggedItem";

        public DraggableViewCell():base(){

        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName != nameof(View) || View == null)
                return;

            var drag = new DragGestureRecognizer();
            drag.DragStarting += (s, e) => e.Data.Properties[DraggedItem] = BindingContext;

            var drop = new DropGestureRecognizer();
            drop.Drop += (s, e) =>
            {
                e.Handled = true;
                (Parent as DraggableListView)?.MoveItem(e.Data.Properties[DraggedItem], BindingContext);
            };

            View.GestureRecognizers.Add(drag);
            View.GestureRecognizers.Add(drop);
        }
    }
}
