using System;

namespace MySystem.Models
{
    /// <summary>
    /// Admin account; the same table as BsModels.SysAdmin.
    /// </summary>
    public class SysAdmin : BsModels.SysAdmin
    {
    }
}
