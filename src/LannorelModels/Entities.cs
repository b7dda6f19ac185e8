using System;

namespace MySystem.LannorelModels
{
    /// <summary>
    /// The same table as Models.MachineForMerNo.
    /// </summary>
    public class MachineForMerNo : Models.MachineForMerNo { }

    /// <summary>
    /// The same table as Models.PosMachinesTwo.
    /// </summary>
    public class PosMachinesTwo : Models.PosMachinesTwo { }

    /// <summary>
    /// The same table as Models.PosMerchantInfo.
    /// </summary>
    public class PosMerchantInfo : Models.PosMerchantInfo { }

    /// <summary>
    /// The same table as Models.StoreForCode.
    /// </summary>
    public class StoreForCode : Models.StoreForCode { }

    /// <summary>
    /// The same table as Models.StoreForName.
    /// </summary>
    public class StoreForName : Models.StoreForName { }

    /// <summary>
    /// The same table as Models.StoreHouse.
    /// </summary>
    public class StoreHouse : Models.StoreHouse { }

    /// <summary>
    /// The same table as Models.UserForMakerCode.
    /// </summary>
    public class UserForMakerCode : Models.UserForMakerCode { }

    /// <summary>
    /// The same table as Models.UserTradeDaySummary.
    /// </summary>
    public class UserTradeDaySummary : Models.UserTradeDaySummary { }

    /// <summary>
    /// The same table as Models.Users.
    /// </summary>
    public class Users : Models.Users { }
}
