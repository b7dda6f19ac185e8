namespace MySystem.PublicClass.GraphQL
{
    /// <summary>
    /// The data source that the GraphQL query type is given; it declares no members yet.
    /// </summary>
    public interface IRepository
    {
    }
}
