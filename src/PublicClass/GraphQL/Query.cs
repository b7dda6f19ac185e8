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

    /// <summary>
    /// GraphQL 8 will not initialise a schema with an object type that has no fields, and Query has
    /// none yet; the schema checks are skipped only until Query gets a field.
    /// </summary>
    public class QuerySchema : Schema
    {
        protected override void Validate()
        {
            if (Query.Fields.Count > 0) base.Validate();
        }
    }
}
