namespace UI.Core.Communication
{
    /// <summary>
    /// The device's answer to a SIM PIN operation: &lt;SIMPIN_OP_RESULT&gt;:&lt;1 = success|0&gt;,&lt;message&gt;.
    /// </summary>
    public sealed class SimOperationInfo
    {
        public SimOperationInfo(string success, string result)
        {
            // Only exactly "1" counts as success; null, "01" or " 1" give false.
            Success = string.Equals(success, "1", System.StringComparison.Ordinal);
            Result = result;
        }

        public bool Success { get; }

        public string Result { get; }
    }
}
