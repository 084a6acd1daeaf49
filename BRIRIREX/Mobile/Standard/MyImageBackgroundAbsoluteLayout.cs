/*
 * Fills its area with a background photo and centres a faint logo over it. The logo is switched
 * between a portrait and a landscape source as the allocated size changes orientation.
 */
using System.Linq;
using Xamarin.Forms;


namespace BRIRIREX.Mobile.Standard
{
    public class MyImageBackgroundAbsoluteLayout : AbsoluteLayout
    {
        /// <summary>
        /// A public field so that OnSizeAllocated can swap its source later.
        /// </summary>
        public Image LogoImage;

        public MyImageBackgroundAbsoluteLayout()
        {
            Image imageback = new Image
            {
                Source = "Mountains.jpg",
                Aspect = Aspect.AspectFill
            };

            AbsoluteLayout.SetLayoutFlags(imageback, AbsoluteLayoutFlags.All);
            // With AbsoluteLayoutFlags.All the width and height of 1 fill the layout. Because the
            // child is as large as the parent, the proportional position has no room to move it,
            // so the image covers everything.
            AbsoluteLayout.SetLayoutBounds(imageback, new Rectangle(1, 1, 1, 1));
            Children.Add(imageback);

            StackLayout stackLayout = new StackLayout();

            LogoImage = new Image
            {
                Source = "BRARIVELIcons",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 0.3
            };

            stackLayout.Children.Add(LogoImage);

            AbsoluteLayout.SetLayoutFlags(stackLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stackLayout, new Rectangle(0, 0, 1, 1));
            Children.Add(stackLayout);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Negative sizes are not a real allocation and are ignored.
            if (width < 0 || height < 0)
                return;

            // Square counts as portrait. For example, 400x800 or 500x500 keeps BRARIVELIcons,
            // while 800x400 uses BRARIVELIconsLand.
            if (width <= height)
                LogoImage.Source = "BRARIVELIcons";
            else
                LogoImage.Source = "BRARIVELIconsLand";

        }
    }
}
