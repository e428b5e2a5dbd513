/*
 * Holds the selected grid detail descriptor and applies a filter; a second contract exposes a
 * bindable collection of detail descriptors.
 */
using System.Collections.ObjectModel;
namespace RalnoRa.Framework
{

    public interface IDetailDescriptor
    {

        GridDetailDescriptor SelectedDetailDescriptor { get; set; }
        void ApplyFilter();

    }

    public  interface IDetailDescriptorData
    {
        ObservableCollection<DetailDescriptor> BindingDetailDescriptor { get; set; }

    }
}
