// Stand-in for Xamarin.Forms' XamlG build step: for each .xaml with an x:Class whose class has no InitializeComponent
// in any piece, generates the partial class with InitializeComponent() (LoadFromXaml, then one field per x:Name).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlG
{
    [Generator]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";

        static readonly Dictionary<string, string[]> Uris = new Dictionary<string, string[]>
        {
            ["http://xamarin.com/schemas/2014/forms"] = new[] { "Xamarin.Forms", "Xamarin.Forms.Shapes" },
            ["http://prismlibrary.com"] = new[] { "Prism.Unity", "Prism.Mvvm", "Prism.Behaviors" },
        };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var xamls = context.AdditionalTextsProvider.Where(t => t.Path.EndsWith(".xaml")).Select((t, c) => t.GetText(c)?.ToString());
            context.RegisterSourceOutput(xamls.Combine(context.CompilationProvider), (output, pair) =>
            {
                string name = null;
                var source = pair.Left == null ? null : Generate(pair.Left, pair.Right, out name);
                if (source != null)
                    output.AddSource(name + ".g.cs", source);
            });
        }

        static string Generate(string xaml, Compilation compilation, out string className)
        {
            className = null;
            var root = XDocument.Parse(xaml).Root;
            var fullName = root.Attribute(XName.Get("Class", X2009))?.Value;
            if (fullName == null)
                return null;
            var existing = compilation.GetTypeByMetadataName(fullName);
            // Xamarin.Forms' own XamlG, an MSBuild task, generates code for every .xaml given its
            // build action without looking at the compilation; this stub skips any class that
            // already declares InitializeComponent.
            if (existing != null && existing.GetMembers("InitializeComponent").Any())
                return null;
            className = fullName;
            var ns = fullName.Substring(0, fullName.LastIndexOf('.'));
            var name = fullName.Substring(fullName.LastIndexOf('.') + 1);
            var baseType = Resolve(root, compilation);
            var fields = new List<(string Name, string Type)>();
            Collect(root, compilation, fields);
            var code = new StringBuilder();
            code.AppendLine("namespace " + ns).AppendLine("{");
            code.AppendLine("    partial class " + name + (baseType == null ? "" : " : " + baseType)).AppendLine("    {");
            foreach (var field in fields)
                code.AppendLine("        private " + field.Type + " " + field.Name + ";");
            code.AppendLine("        private void InitializeComponent()").AppendLine("        {");
            code.AppendLine("            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(" + name + "));");
            foreach (var field in fields)
                code.AppendLine("            " + field.Name + " = global::Xamarin.Forms.ElementExtensions.FindByName<" + field.Type + ">(this, \"" + field.Name + "\");");
            code.AppendLine("        }").AppendLine("    }").AppendLine("}");
            return code.ToString();
        }

        static void Collect(XElement element, Compilation compilation, List<(string, string)> fields)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "DataTemplate")
                    continue;
                var name = child.Attribute(XName.Get("Name", X2009))?.Value;
                var type = child.Name.LocalName.Contains(".") ? null : Resolve(child, compilation);
                if (name != null && type != null)
                    fields.Add((name, type));
                Collect(child, compilation, fields);
            }
        }

        static string Resolve(XElement element, Compilation compilation)
        {
            var uri = element.Name.NamespaceName;
            if (!Uris.TryGetValue(uri, out var namespaces))
            {
                var clr = uri.Split(';')[0];
                namespaces = new[] { clr.Substring(clr.IndexOf(':') + 1) };
            }
            foreach (var ns in namespaces)
            {
                var type = compilation.GetTypeByMetadataName(ns + "." + element.Name.LocalName);
                if (type != null)
                    return "global::" + type.ToDisplayString();
            }
            return null;
        }
    }
}
