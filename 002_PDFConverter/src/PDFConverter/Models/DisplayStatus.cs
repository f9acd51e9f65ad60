namespace PDFConverter.Models
{
    /// <summary>
    /// 除了加载状态和执行状态外的状态信息
    /// </summary>
    public class DisplayStatus
    {
        /// <summary>
        /// 加载状态
        /// </summary>
        public LoadState LoadState { get;set; }
        
        /// <summary>
        /// 执行状态
        /// </summary>
        public ExecuteState ExecuteState { get; set; }

        /// <summary>
        /// BaseTaskModel creates one instance of this and later updates its fields in place.
        /// </summary>
        public DisplayStatus(LoadState loadState,ExecuteState executeState)
        {
            LoadState = loadState;
            ExecuteState = executeState;
        }

    }

}
