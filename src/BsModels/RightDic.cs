using System;

namespace MySystem.BsModels
{
    /// <summary>
    /// Menu right: SpModels.RightDic plus the operation rights in OtherRight.
    /// </summary>
    public class RightDic : SpModels.RightDic
    {
        public string	OtherRight	{ get; set; }
    }
}
