/*
 * Button that carries a bool IsLighting dependency property, which defaults to false and can be
 * set or reacted to by styles and bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALNEBEX.UI
{
    /// <summary>
    /// Custom Button with a lighting state
    /// </summary>
    public class MainButton : Button
    {
        // Define Lighting Property 
        public static readonly DependencyProperty IsLightingProperty =
            DependencyProperty.Register("IsLighting", typeof(bool),
                typeof(MainButton), new PropertyMetadata(false));

        public bool IsLighting
        {
            get { return (bool)GetValue(IsLightingProperty); }
            set { SetValue(IsLightingProperty, value); }
        }

        public MainButton()
        {
            IsLighting = false;
        }

        static MainButton()
        {
            // Without this override the control keeps Button's default style instead of looking
            // for a MainButton style in the theme.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MainButton),
                new FrameworkPropertyMetadata(typeof(MainButton)));
        }
    }
}
