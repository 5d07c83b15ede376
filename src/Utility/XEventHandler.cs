namespace BriraFen.Lbw.Database.Utility {

    /// <summary>代表處理 XEvent 事件的方法。</summary>
    public delegate void XEventHandler(object sender, XEventArgs e);
}
