using System.ComponentModel.Composition;

namespace XRest.InjectedFunctions
{
	/// <summary>
	/// A button function that is not in the POS's own list: those of this folder and of the plug-ins
	/// in plugins/. MEF finds every class that implements it (MainWindow.InjectedFunctions); a
	/// button whose function is the function's name runs it.
	/// </summary>
	[InheritedExport]
	public interface XDFunction
	{
		string GetFunctionName();

		FunctionProperties GetFunctionProperties();

		void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter);
	}
}
