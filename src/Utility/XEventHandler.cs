namespace BriraFen.Lbw.Database.Utility {

    /// <summary>Methode, die ein Ereignis mit XEventArgs behandelt.</summary>
    public delegate void XEventHandler(object sender, XEventArgs e);
}
