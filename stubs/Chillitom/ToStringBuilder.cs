// A small stand-in that replaces the outside library Chillitom ToStringBuilder (which is not
// served by any package registry), written from the program's calls.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;

namespace Chillitom
{
    /// <summary>
    /// Builds a readable string from chosen members of a <typeparamref name="T"/>.
    /// </summary>
    public class ToStringBuilder<T>
    {
        private readonly List<Expression<Func<T, object>>> _members = new List<Expression<Func<T, object>>>();

        private List<KeyValuePair<string, Func<T, object>>> _getters;

        private bool _multiLine;

        /// <summary>
        /// Adds a member, given as a lambda such as <c>e =&gt; e.Name</c>.
        /// </summary>
        public ToStringBuilder<T> Include(Expression<Func<T, object>> pMember)
        {
            _members.Add(pMember);
            _getters = null;
            return this;
        }

        /// <summary>
        /// Chooses one member per line instead of a single line.
        /// </summary>
        public ToStringBuilder<T> MultiLine(bool pMultiLine)
        {
            _multiLine = pMultiLine;
            return this;
        }

        /// <summary>
        /// Compiles the member getters.
        /// </summary>
        public ToStringBuilder<T> Compile()
        {
            _getters = new List<KeyValuePair<string, Func<T, object>>>();
            foreach (var member in _members)
            {
                Expression body = member.Body;
                var unary = body as UnaryExpression;
                if (unary != null && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                {
                    body = unary.Operand;
                }

                var memberExpression = body as MemberExpression;
                if (memberExpression == null)
                {
                    throw new ArgumentException("Expected a member access such as e => e.Name: " + member);
                }

                _getters.Add(new KeyValuePair<string, Func<T, object>>(memberExpression.Member.Name, member.Compile()));
            }

            return this;
        }

        /// <summary>
        /// Returns the type name followed by each included member as <c>Name = value</c>.
        /// </summary>
        public string Stringify(T pTarget)
        {
            if (_getters == null)
            {
                Compile();
            }

            string separator = _multiLine ? "," + Environment.NewLine + "    " : ", ";
            var sb = new StringBuilder(typeof(T).Name).Append('{');
            if (_multiLine && _getters.Count > 0)
            {
                sb.Append(Environment.NewLine).Append("    ");
            }

            for (int i = 0; i < _getters.Count; i++)
            {
                object value = _getters[i].Value(pTarget);
                sb.Append(i > 0 ? separator : string.Empty)
                  .Append(_getters[i].Key).Append(" = ").Append(value == null ? "null" : value.ToString());
            }

            if (_multiLine && _getters.Count > 0)
            {
                sb.Append(Environment.NewLine);
            }

            return sb.Append('}').ToString();
        }
    }
}
