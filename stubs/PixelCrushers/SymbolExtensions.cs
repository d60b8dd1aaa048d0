// Stand-in for PixelCrushers.DialogueSystem.SymbolExtensions: the MethodInfo of the method a lambda calls.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace PixelCrushers.DialogueSystem
{
    public static class SymbolExtensions
    {
        /// <summary>Given () => Method(args), returns Method's MethodInfo.</summary>
        public static MethodInfo GetMethodInfo(Expression<Action> expression)
        {
            return GetMethodInfo((LambdaExpression)expression);
        }

        /// <summary>Given x => x.Method(args), returns Method's MethodInfo.</summary>
        public static MethodInfo GetMethodInfo<T>(Expression<Action<T>> expression)
        {
            return GetMethodInfo((LambdaExpression)expression);
        }

        public static MethodInfo GetMethodInfo(LambdaExpression expression)
        {
            Expression body = expression.Body;
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert) body = unary.Operand;
            if (body is MethodCallExpression call) return call.Method;
            throw new ArgumentException("Invalid Expression. Expression should consist of a Method call only.");
        }
    }
}
