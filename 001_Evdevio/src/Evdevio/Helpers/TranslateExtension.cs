/*
 * XAML markup extension that binds a text to a localized string by its key.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        public string StringFormat { get; set; }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            // The path "[key]" targets the indexer of LocalizationResourceManager.Instance, so the
            // binding re-reads it when SetCulture raises PropertyChanged; StringFormat then wraps
            // the translated text.
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Text}]",
                Source = LocalizationResourceManager.Instance,
                StringFormat = StringFormat
            };
        }
    }
}
