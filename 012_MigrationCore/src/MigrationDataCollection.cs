/*
 * Groups the per-version MigrationData objects together with the one currently selected, as
 * bindable dependency properties on a Freezable. CurruentMigrationData is a separate property, and
 * nothing here ties it to the items of MigrationDataList.
 */
using System.Windows;

namespace MigrationCore
{
    class MigrationDataCollection : Freezable
    {
        public static readonly DependencyProperty MigrationDataListProperty =
            DependencyProperty.Register("MigrationDataList", typeof(FreezableCollection<MigrationData>), typeof(MigrationDataCollection),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)); 

        public static readonly DependencyProperty CurruentMigrationDataProperty =
            DependencyProperty.Register("CurruentMigrationData", typeof(MigrationData), typeof(MigrationDataCollection),
                                            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        /// <summary>
        /// The list is created per instance, since the registered default is null.
        /// </summary>
        public MigrationDataCollection()
        {
            MigrationDataList = new FreezableCollection<MigrationData>();
        }

        public FreezableCollection<MigrationData> MigrationDataList
        {
            get { return this.GetValue(MigrationDataListProperty) as FreezableCollection<MigrationData>; }
            set { this.SetValue(MigrationDataListProperty, value); }
        }

        public MigrationData CurruentMigrationData
        {
            get { return this.GetValue(CurruentMigrationDataProperty) as MigrationData; }
            set { this.SetValue(CurruentMigrationDataProperty, value); }
        }

        /// <summary>
        /// Returns the same instance, so a binding path such as Data.MigrationDataList resolves to
        /// this object's own properties.
        /// </summary>
        public MigrationDataCollection Data { get { return this; } }

        /// <summary>
        /// Cloning relies on this for a blank instance before property values are copied over.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            var val =  new MigrationDataCollection();

            return val;
        }

    }
}
