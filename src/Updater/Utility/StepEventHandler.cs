namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>代表處理進度事件的方法。</summary>
    /// <param name="sender">事件的來源（Source）。</param>
    /// <param name="e">事件資料等等。</param>
    public delegate void StepEventHandler(object sender, StepEventArgs e);
}
