/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class EnumerateAssetTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;
    
    internal EnumerateAssetTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public uint Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((uint)(this.results[0]));
        }
    }
    
    /// <remarks/>
    public uint Count {
        get {
            this.RaiseExceptionIfNecessary();
            return ((uint)(this.results[1]));
        }
    }
    
    /// <remarks/>
    public uint[] AssetTypes {
        get {
            this.RaiseExceptionIfNecessary();
            return ((uint[])(this.results[2]));
        }
    }
}
