/*
 * Implements IRepository, holding a WebCMSEntities context created with each instance.
 */
using MySystem.Models;

namespace MySystem.PublicClass.GraphQL
{
    public class Repository : IRepository
    {
        MySystem.Models.WebCMSEntities db=new Models.WebCMSEntities();
        public Repository()
        {
        }
    }
}
