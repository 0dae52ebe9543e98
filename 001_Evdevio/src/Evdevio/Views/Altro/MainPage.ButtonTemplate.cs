/*
 * Builds in code a control template's visual tree: a clipped Frame without shadow or padding
 * wrapping a transparent ContentPresenter. The parts are registered by name, and their colours,
 * corner radius, content and automation id are bound to the templated parent.
 */
using Evdevio.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class MainPage : ContentPage
    {
        private static Frame LoadButtonTemplate()
        {
            var border = new Frame()
            {
                HasShadow = false,
                IsClippedToBounds = true,
                Padding = new Thickness(0)
            };

            var content = new ContentPresenter()
            {
                BackgroundColor = Color.Transparent
            };

            // The name scope on the frame lets PART_Border and PART_Content be looked up by name;
            // StyleId is set only if still null.
            var nameScope = new NameScope();
            NameScope.SetNameScope(border, nameScope);
            ((INameScope)nameScope).RegisterName("PART_Border", border);
            if (border.StyleId == null)
                border.StyleId = "PART_Border";
            ((INameScope)nameScope).RegisterName("PART_Content", content);
            if (content.StyleId == null)
                content.StyleId = "PART_Content";

            // These bindings resolve against whichever control the template is applied to.
            border.SetBinding(VisualElement.BackgroundColorProperty, TemplateBinding("BackgroundColor"));
            border.SetBinding(Frame.BorderColorProperty, TemplateBinding("BorderColor"));
            border.SetBinding(Frame.CornerRadiusProperty, TemplateBinding("CornerRadius"));

            content.SetBinding(Element.AutomationIdProperty, TemplateBinding("AutomationId"));
            content.SetBinding(ContentPresenter.ContentProperty, TemplateBinding("Content"));

            border.Content = content;
            return border;
        }

        private static BindingBase TemplateBinding(string path)
        {
            // Produces the same binding as the TemplateBinding markup extension for this path.
            return ((IMarkupExtension<BindingBase>)new TemplateBindingExtension() { Path = path }).ProvideValue(null);
        }
    }
}
