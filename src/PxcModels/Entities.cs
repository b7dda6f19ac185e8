using System;

namespace MySystem.PxcModels
{
    /// <summary>
    /// The same table as Models.ConsumerOrderForNo.
    /// </summary>
    public class ConsumerOrderForNo : Models.ConsumerOrderForNo { }

    /// <summary>
    /// The same table as Models.ConsumerOrders.
    /// </summary>
    public class ConsumerOrders : Models.ConsumerOrders { }

    /// <summary>
    /// The same table as Models.MachineForMerNo.
    /// </summary>
    public class MachineForMerNo : Models.MachineForMerNo { }

    /// <summary>
    /// The same table as Models.MachineForSnNo.
    /// </summary>
    public class MachineForSnNo : Models.MachineForSnNo { }

    /// <summary>
    /// The same table as Models.MerchantAddInfo.
    /// </summary>
    public class MerchantAddInfo : Models.MerchantAddInfo { }

    /// <summary>
    /// The same table as Models.MerchantInfo.
    /// </summary>
    public class MerchantInfo : Models.MerchantInfo { }

    /// <summary>
    /// The same table as Models.OrderForNo.
    /// </summary>
    public class OrderForNo : Models.OrderForNo { }

    /// <summary>
    /// The same table as Models.OrderProduct.
    /// </summary>
    public class OrderProduct : Models.OrderProduct { }

    /// <summary>
    /// The same table as Models.Orders.
    /// </summary>
    public class Orders : Models.Orders { }

    /// <summary>
    /// The same table as Models.PosCouponForUser.
    /// </summary>
    public class PosCouponForUser : Models.PosCouponForUser { }

    /// <summary>
    /// The same table as Models.PosCouponOrders.
    /// </summary>
    public class PosCouponOrders : Models.PosCouponOrders { }

    /// <summary>
    /// The same table as Models.PosCoupons.
    /// </summary>
    public class PosCoupons : Models.PosCoupons { }

    /// <summary>
    /// The same table as Models.PosMachinesTwo.
    /// </summary>
    public class PosMachinesTwo : Models.PosMachinesTwo { }

    /// <summary>
    /// The same table as Models.PosMerchantInfo.
    /// </summary>
    public class PosMerchantInfo : Models.PosMerchantInfo { }

    /// <summary>
    /// The same table as Models.UserAccount.
    /// </summary>
    public class UserAccount : Models.UserAccount { }

    /// <summary>
    /// The same table as Models.UserAccountRecord.
    /// </summary>
    public class UserAccountRecord : Models.UserAccountRecord { }

    /// <summary>
    /// The same table as Models.UserMachineData.
    /// </summary>
    public class UserMachineData : Models.UserMachineData { }

    /// <summary>
    /// The same table as Models.Users.
    /// </summary>
    public class Users : Models.Users { }
}
