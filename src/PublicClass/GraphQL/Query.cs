using GraphQL;
using GraphQL.Types;

namespace MySystem.PublicClass.GraphQL
{
    public class Query:ObjectGraphType
    {
        /// <summary>
        /// The repository argument is taken but no fields are registered, so the query type exposes
        /// no fields.
        /// </summary>
        public Query(IRepository repository)
        {
        }
    }
}
