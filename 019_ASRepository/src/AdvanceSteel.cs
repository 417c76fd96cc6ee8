/*
 * Holds the root element of the database configuration file, which
 * DatabaseConfiguration.ReadConfig deserializes into an instance of this class.
 */
using System.Xml.Serialization;

namespace ASRepository
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class AdvanceSteel
    {

        /// <summary>
        /// The field has no initializer, so a fresh instance, such as the one ReadConfig returns
        /// when no file exists, has a null DataSource.
        /// </summary>
        private AdvanceSteelDataSource[] dataSourceField;

        [System.Xml.Serialization.XmlElementAttribute("DataSource")]
        public AdvanceSteelDataSource[] DataSource
        {
            get
            {
                return this.dataSourceField;
            }
            set
            {
                this.dataSourceField = value;
            }
        }
    }
}
