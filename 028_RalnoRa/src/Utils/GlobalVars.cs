/*
 * Holds process-wide state for the application as static fields of a partial class: configuration
 * objects, cached lookup lists, the current customer and session, and events for splash-screen
 * progress and user prompts. Every reader and writer shares the same instances, and nothing here
 * synchronizes access. Reference fields other than GlobalCustomer start as null until assigned.
 */
using MessagingToolkit.QRCode.Codec;
using NCalc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;

namespace RalnoRa.Utils
{
	/// <summary>
	/// A class to store globals.
	/// </summary>
	public static partial class GlobalVars
	{
		#region Globals
		
		/// <summary>
		/// Private, so only code inside this partial class can reach it.
		/// </summary>
		private static List<AdvancedDiscount> _globalListAdvancedDiscounts;

		private static ObservableCollection<Equipment> _globalListEquipment;
		
		public static List<SeriesDiscountBE> GlobalListSeriesDiscount;
		
		public static PointSystemSettings GlobalPointSystemSettings;

		public static UserActionBE GlobalXDPosActions;

		public static List<BarcodeMaskBE> GlobalBarcodeMasksList;
		
		/// <summary>
		/// Created when the type initializes, so it is not null unless code reassigns it.
		/// </summary>
		public static Entity GlobalCustomer = new Entity();
		/// <summary>
		/// Defaults to DateTime.MinValue and Session to 0 until set.
		/// </summary>
		public static DateTime SessionDate;
		public static int Session;
		public static List<DeliveryRegionBE> GlobalListDeliveryRegion;
		public static List<LockedCardsBE> GlobalListLockedCards;
		
		public static List<BarPricesBE> GlobalListBarPrices;
		
		public static List<ItemEcoTax> GlobalListItemEcoTax;
		
		/// <summary>
		/// String-keyed lookup kept apart from GlobalListItemEcoTax; nothing here keeps the two in
		/// step.
		/// </summary>
		public static Dictionary<string, ItemEcoTax> GlobalDictionaryItemEcoTax;
		
		public static LastSaleInformationBE GlobalLastSaleInformation;
		
		public static XDDataSyncService GlobalSyncService;
		
		public static CashDroConfig GlobalCashDroConfig;
		public static CashlogyConfig GlobalCashlogyConfig;
		public static AuttarConfig GlobalAuttarConfig;
		public static CashlogyPermissionsConfig GlobalCashlogyPermissionsConfig;
		/// <summary>
		/// Explicit null matches the default value.
		/// </summary>
		public static ICashMachine GlobalCashMachineDriver = null;
		
		public static FTPRepositoryConfig GlobalFTPRepositoryConfig = null;

		public static FavoritesMenuConfig MenuFavoritesConfig;
		
		public static SmsConfig GlobalSMSConfig;
		
		public static ScaleConfiguration GlobalScaleConfiguration;

		/// <summary>
		/// Static events hold their handlers for the life of the process unless they are
		/// unsubscribed.
		/// </summary>
		public static event EventHandler<IncrementSplashArgs> BroadcastIncrementSplashScreenStepEvent;

		public static event EventHandler<SetSplashCounterArgs> BroadcastSetSplashScreenCounterEvent;

		public static event EventHandler<SetSplashCounterArgs> BroadcastSetSplashScreenCounterMaximumEvent;

		#endregion

		#region Events

		public static event EventHandler<CustomerDirectDebitRequestEventArgs> CustomerDirectDebitRequestEvent;
		

		public static event EventHandler<SelectItemAttributeEventArgs> SelectItemAttributeEvent;

		#endregion
	}
}
