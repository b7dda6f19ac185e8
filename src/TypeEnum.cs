namespace MySystem
{
    /// <summary>
    /// Codes stored in the account tables.
    /// </summary>
    public class TypeEnum
    {
        /// <summary>
        /// UserAccount.UserType; ProfitService writes 2 for the same new end-user account.
        /// </summary>
        public enum UserType
        {
            EndUser = 2
        }

        /// <summary>
        /// UserAccountRecord.ChangeType. 1 trade profit and 40 standard reward are written as
        /// numbers elsewhere; these two take codes of the UserAccountRecord totals that no writer
        /// in the code claims.
        /// </summary>
        public enum AccountRecord
        {
            OpenReward = 50,
            FluxProfit = 60
        }
    }
}
