[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void GetLowAccuracyTimeSynchCompletedEventHandler(object sender, GetLowAccuracyTimeSynchCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
public delegate void SetHighAccuracyTimeSynchCompletedEventHandler(object sender, SetHighAccuracyTimeSynchCompletedEventArgs e);
