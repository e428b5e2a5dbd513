using RalnoRa.Framework;

namespace RalnoRa.Plugins
{
	/// <summary>
	/// This interface extends the functionality of a simple view, feel free to add methods as needed here (always specify the model's class).
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public interface ISimpleViewExtensions<in T> : ISimpleViewExtensions where T : ViewModelBase
	{
		/// <summary>
		/// T is contravariant, so an extension written for a base view model also serves derived
		/// view models.
		/// </summary>
		void Bind(T viewModel);

		void Show(T viewModel);

		void Hide(T viewModel);

		/// <summary>
		/// Only Close returns a value.
		/// </summary>
		bool Close(T viewModel);
	}
}
