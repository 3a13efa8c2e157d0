namespace UI.Core.Config
{
    public static class PropertyIdCalulator
    {
        /// <summary>
        /// Id of the field in a block of parameters: startId + block * offset + field.
        /// </summary>
        public static int CalculatePropertyId(int field, int block, int startId, int offset)
        {
            return startId + block * offset + field;
        }
    }
}
