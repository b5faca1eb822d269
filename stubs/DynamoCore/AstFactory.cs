// Stand-in for the Dynamo host's API, not Dynamo: the code nodes that AstFactory builds, each
// printing as DesignScript.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ProtoCore.AST.AssociativeAST
{
    public abstract class AssociativeNode
    {
    }

    /// <summary>
    /// An identifier or a null, bool, number or string literal, kept as DesignScript writes it.
    /// </summary>
    public class CodeNode : AssociativeNode
    {
        private readonly string _code;

        public CodeNode(string code)
        {
            _code = code;
        }

        public override string ToString()
        {
            return _code;
        }
    }

    public class FunctionCallNode : AssociativeNode
    {
        private readonly string _function;
        private readonly List<AssociativeNode> _arguments;

        public FunctionCallNode(string function, List<AssociativeNode> arguments)
        {
            _function = function;
            _arguments = arguments;
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", _function, string.Join(", ", _arguments));
        }
    }

    public class BinaryExpressionNode : AssociativeNode
    {
        private readonly AssociativeNode _left;
        private readonly AssociativeNode _right;

        public BinaryExpressionNode(AssociativeNode left, AssociativeNode right)
        {
            _left = left;
            _right = right;
        }

        public override string ToString()
        {
            return string.Format("{0} = {1};", _left, _right);
        }
    }

    public static class AstFactory
    {
        public static AssociativeNode BuildAssignment(AssociativeNode lhs, AssociativeNode rhs)
        {
            return new BinaryExpressionNode(lhs, rhs);
        }

        public static AssociativeNode BuildNullNode()
        {
            return new CodeNode("null");
        }

        public static AssociativeNode BuildBooleanNode(bool value)
        {
            return new CodeNode(value ? "true" : "false");
        }

        public static AssociativeNode BuildIntNode(long value)
        {
            return new CodeNode(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A whole value keeps a ".0" so that DesignScript reads it as a double, not an int.
        /// </summary>
        public static AssociativeNode BuildDoubleNode(double value)
        {
            var code = value.ToString("R", CultureInfo.InvariantCulture);
            return new CodeNode(code.All(c => char.IsDigit(c) || c == '-') ? code + ".0" : code);
        }

        public static AssociativeNode BuildStringNode(string value)
        {
            return new CodeNode("\"" + value + "\"");
        }

        /// <summary>
        /// The call is named by the delegate's declaring type and method.
        /// </summary>
        public static AssociativeNode BuildFunctionCall<T1, T2, T3, T4, T5, T6, T7, TResult>(
            Func<T1, T2, T3, T4, T5, T6, T7, TResult> func, List<AssociativeNode> arguments)
        {
            return new FunctionCallNode(func.Method.DeclaringType.FullName + "." + func.Method.Name, arguments);
        }
    }
}
