namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>Methode, die ein Ereignis zum Fortschritt behandelt.</summary>
    /// <param name="sender">Die Quelle des Ereignisses</param>
    /// <param name="e">Die Ereignisdaten</param>
    public delegate void StepEventHandler(object sender, StepEventArgs e);
}
