namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>Methode, die ein Ereignis zu einer Version behandelt.</summary>
    /// <param name="sender">Die Quelle des Ereignisses</param>
    /// <param name="e">Die Ereignisdaten</param>
    public delegate void DbVersionEventHandler(object sender, DbVersionEventArgs e);
}
