using System;
using System.Globalization;
using System.Linq;
using CoreNodeModels.Input;
using Dynamo.Controls;
using Dynamo.Graph.Connectors;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Dynamo.ViewModels;

namespace Tallavik.DS.Common.Example
{
    /// <summary>
    /// Does the host's part on the stand-in: places an input, a SetVar and a GetVar for each
    /// NAME=VALUE argument, the force nodes after the first SetVar, and runs the graph twice.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0 || args.Any(arg => !arg.Contains('=')))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- NAME=VALUE ...");
                return 1;
            }

            var model = new DynamoModel();
            SetVar firstSetter = null;
            GetVar getter = null;
            foreach (var arg in args)
            {
                var name = arg.Substring(0, arg.IndexOf('='));
                var input = Input(arg.Substring(name.Length + 1));
                var setter = new SetVar();
                model.Nodes.Add(input);
                model.Nodes.Add(setter);
                new ConnectorModel(input.OutPorts[0], setter.InPorts[0]);
                // What the name box does when it loses focus.
                setter.VarName = name;
                setter.UpdateName();
                firstSetter = firstSetter ?? setter;

                // Picks the setter in the dropdown as a user would; -1 where it is not listed.
                getter = new GetVar();
                model.Nodes.Add(getter);
                getter.SelectedIndex = getter.Items.ToList().FindIndex(item => item.Item == setter);
            }

            var forceChilds = new ForceChildsEval();
            var forceChildrens = new ForceChildrensEval();
            model.Nodes.Add(forceChilds);
            model.Nodes.Add(forceChildrens);
            new ConnectorModel(firstSetter.OutPorts[0], forceChilds.InPorts[0]);
            new ConnectorModel(forceChilds.OutPorts[0], forceChildrens.InPorts[0]);
            var dynamoViewModel = new DynamoViewModel(model);
            new ForceChildsEvalNodeViewCustomization().CustomizeView(forceChilds, new NodeView(new NodeViewModel(dynamoViewModel)));
            new ForceChildrensEvalNodeViewCustomization().CustomizeView(forceChildrens, new NodeView(new NodeViewModel(dynamoViewModel)));

            Console.WriteLine("GetVar items: " + string.Join(", ", getter.Items.Select(item => item.Name)));
            for (var run = 1; run <= 2; run++)
            {
                Console.WriteLine("Run {0}:", run);
                foreach (var built in model.Run())
                    Console.WriteLine("  {0}: {1}", built.Node.GetType().Name, string.Join(" ", built.Code));
            }
            return 0;
        }

        /// <summary>
        /// The input node that the text fits: a bool, a whole number, another number, an ISO date
        /// and time, else a string.
        /// </summary>
        private static NodeModel Input(string value)
        {
            if (bool.TryParse(value, out var flag))
                return new BoolSelector { Value = flag };
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var whole))
                return new IntegerSlider { Value = whole };
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                return new DoubleInput { Value = number };
            if (System.DateTime.TryParseExact(value, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return new CoreNodeModels.Input.DateTime { Value = date };
            return new CoreNodeModels.Input.String { Value = value };
        }
    }
}
