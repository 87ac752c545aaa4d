// Stand-in for IQToolkit's Query<T> and query provider: instead of translating the expression to SQL,
// it runs the query with LINQ to objects over the rows a loader returns, each time the query is run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace IQToolkit
{
    public class Query<T> : IOrderedQueryable<T>
    {
        private readonly QueryProvider _provider;
        private readonly Expression _expression;

        public Query(Func<IEnumerable<T>> loader)
        {
            _provider = new QueryProvider(this, () => loader().AsQueryable());
            _expression = Expression.Constant(this);
        }

        /// <summary>
        /// This stub's constructor accepts a null provider or expression, and an expression of any
        /// type, without a check, unlike IQToolkit's Query&lt;T&gt;, which throws
        /// ArgumentNullException for null and ArgumentOutOfRangeException when the expression's
        /// type is not an IQueryable&lt;T&gt;.
        /// </summary>
        internal Query(QueryProvider provider, Expression expression)
        {
            _provider = provider;
            _expression = expression;
        }

        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get { return _expression; } }
        public IQueryProvider Provider { get { return _provider; } }

        public IEnumerator<T> GetEnumerator()
        {
            return _provider.Execute<IEnumerable<T>>(_expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class QueryProvider : IQueryProvider
    {
        private readonly object _root;
        private readonly Func<IQueryable> _source;

        internal QueryProvider(object root, Func<IQueryable> source)
        {
            _root = root;
            _source = source;
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new Query<TElement>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            Type elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(o => o.IsGenericType && o.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(Query<>).MakeGenericType(elementType),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { this, expression }, null);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)Execute(expression);
        }

        /// <summary>Loads the rows, puts them where the query names its root, and runs it in memory.</summary>
        public object Execute(Expression expression)
        {
            IQueryable rows = _source();
            Expression rewritten = new RootReplacer(_root, rows.Expression).Visit(expression);
            if (typeof(IQueryable).IsAssignableFrom(rewritten.Type))
                return rows.Provider.CreateQuery(rewritten);
            return rows.Provider.Execute(rewritten);
        }

        private class RootReplacer : ExpressionVisitor
        {
            private readonly object _root;
            private readonly Expression _replacement;

            public RootReplacer(object root, Expression replacement)
            {
                _root = root;
                _replacement = replacement;
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                return node.Value == _root ? _replacement : node;
            }
        }
    }
}
