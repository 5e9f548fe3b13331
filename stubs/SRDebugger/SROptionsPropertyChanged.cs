// Stand-in for SRDebugger (Stompy Robot): the delegate type of SROptions.PropertyChanged.
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
