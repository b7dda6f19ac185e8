using System;

namespace MySystem.Models
{
    /// <summary>
    /// Placard read mark; the same table as BsModels.MsgPlacardRead.
    /// </summary>
    public class MsgPlacardRead : BsModels.MsgPlacardRead
    {
    }
}
