namespace MySystem.Models.Status
{
    /// <summary>
    /// PosMachinesTwo.Status: 1 open, 0 closed (PosMachinesTwoController Open/Close); -1 is written by
    /// SysTools ChangePos on the machine taken out of service ("原机具不可用").
    /// </summary>
    public enum PosStatus
    {
        Trouble = -1,
        Closed = 0,
        Normal = 1,
    }

    /// <summary>PosMachinesTwo.BindingState: 0 unbound, 1 bound (SycnSpBindService, SysTools Unbind).</summary>
    public enum BindingStatus
    {
        NotBound = 0,
        Bound = 1,
    }

    /// <summary>
    /// SpModels.BindRecord.Status: 1 waiting for SycnSpBindService, 2 taken in; -1 is the failure mark
    /// the other intake workers write (CheckWeChatSignService, CheckAlipaySignService).
    /// </summary>
    public enum BindResult
    {
        Failed = -1,
        Waiting = 1,
        Done = 2,
    }

    /// <summary>PosMachinesTwo.ActivationState: 0 not activated, 1 activated (SysTools CheckMachine).</summary>
    public enum ActivationStatus
    {
        NotActivated = 0,
        Activated = 1,
    }

    /// <summary>PreSendStockDetail.Status: 1 open, 0 closed, -1 deleted (PreSendStockDetailController).</summary>
    public enum PreSendSnProcessStatus
    {
        Deleted = -1,
        Closed = 0,
        OnProcess = 1,
    }
}
