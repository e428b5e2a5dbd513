using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Presenter of the equipment brands (rows of EquipmentBrands), as the service order priority
    /// presenter is of the priorities: it keeps the list of the last load.
    /// </summary>
    public class EquipmentBrandPresenter : PresenterBase<EquipmentBrand>
    {
        private readonly SimpleObjectProvider<EquipmentBrand> _provider = new SimpleObjectProvider<EquipmentBrand>();

        public List<EquipmentBrand> EquipmentBrandList { get; private set; } = new List<EquipmentBrand>();

        public override List<EquipmentBrand> GetEntityList(bool LoadFullData = false) => EquipmentBrandList = _provider.GetAll();

        public override IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

        public override bool Save(EquipmentBrand value, bool isNew) => _provider.Save(value, isNew);

        public override bool Delete(EquipmentBrand value) => _provider.Delete(value);

        public override bool Save(object value, bool isNew) => value is EquipmentBrand brand && Save(brand, isNew);

        public override bool Delete(object value) => value is EquipmentBrand brand && Delete(brand);

        public EquipmentBrand Get(string keyId) => _provider.Get(keyId);

        public string GetNextFreeKeyId() => _provider.GetNextFreeKeyId();
    }

    /// <summary>Presenter of the equipment models (rows of EquipmentModels), each of a brand.</summary>
    public class EquipmentModelPresenter : PresenterBase<EquipmentModel>
    {
        private readonly SimpleObjectProvider<EquipmentModel> _provider = new SimpleObjectProvider<EquipmentModel>();

        public List<EquipmentModel> EquipmentModelList { get; private set; } = new List<EquipmentModel>();

        public override List<EquipmentModel> GetEntityList(bool LoadFullData = false) => EquipmentModelList = _provider.GetAll();

        public override IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

        public override bool Save(EquipmentModel value, bool isNew) => _provider.Save(value, isNew);

        public override bool Delete(EquipmentModel value) => _provider.Delete(value);

        public override bool Save(object value, bool isNew) => value is EquipmentModel model && Save(model, isNew);

        public override bool Delete(object value) => value is EquipmentModel model && Delete(model);

        public EquipmentModel Get(string keyId) => _provider.Get(keyId);

        public string GetNextFreeKeyId() => _provider.GetNextFreeKeyId();

        /// <summary>The models of the brand.</summary>
        public List<EquipmentModel> GetAllModels(string brandKeyId) => _provider.GetAll().Where(x => x.BrandKeyId == brandKeyId).ToList();

        /// <summary>Saves the models of a brand as edited (new ones inserted).</summary>
        public void Save(List<EquipmentModel> models) => models.ForEach(x => Save(x, x.IsNew));

        public void Delete(List<EquipmentModel> models) => models.ForEach(x => Delete(x));

        /// <summary>Deletes the models of a brand being deleted.</summary>
        public void DeleteBrand(IEnumerable<EquipmentModel> models) => Delete(models.ToList());
    }
}
