using MySystem.Models;

namespace MySystem.PublicClass.GraphQL
{
    public class Repository : IRepository
    {
        public Repository()
        {
        }
    }
}
