/*
 * Holds the seven parts of a postal address as string fields, each exposed through a get/set
 * property, and reports whether all of them are blank. Every field starts as an empty string. The
 * seven-argument constructor stores each value as given, so null can enter through it or through
 * any setter, and isAddressEmpty treats null and empty alike.
 */
using System;

namespace Autodesk.Aec.Ifc.Interop
{

    public class AddressDetail
    {
        private String m_internalLocation = String.Empty;
        private String m_addressLines = String.Empty;
        private String m_postalBox = String.Empty;
        private String m_town = String.Empty;
        private String m_region = String.Empty;
        private String m_postalCode = String.Empty;
        private String m_country = String.Empty;

        public AddressDetail()
        {
        }

        /// <summary>
        /// Arguments are stored in the order they are passed, with no trimming or null replacement,
        /// so a caller that swaps two strings swaps the fields.
        /// </summary>
        public AddressDetail(String internalLocation,
                                    String adressLines,
                                    String postalBox,
                                    String town,
                                    String region,
                                    String postalCode,
                                    String country)
       {
            m_internalLocation = internalLocation;
            m_addressLines = adressLines;
            m_postalBox = postalBox;
            m_town = town;
            m_region = region;
            m_postalCode = postalCode;
            m_country = country;
        }


       public String InternalLocation
       {
           get { return m_internalLocation; }
           set { m_internalLocation = value; }
       }

       public String AddressLines
       {
           get { return m_addressLines; }
           set { m_addressLines = value; }
       }

       public String PostalBox
       {
           get { return m_postalBox; }
           set { m_postalBox = value; }
       }

       public String Town
       {
           get { return m_town; }
           set { m_town = value; }
       }

       public String Region
       {
           get { return m_region; }
           set { m_region = value; }
       }

       public String PostalCode
       {
           get { return m_postalCode; }
           set { m_postalCode = value; }
       }

       public String Country
       {
           get { return m_country; }
           set { m_country = value; }
       }


       /// <summary>
       /// Returns true only when all seven fields are null or empty. A single non-empty field makes
       /// it false, even one holding only a space: Town = " " with the rest empty gives false.
       /// </summary>
       public Boolean isAddressEmpty()
       {
           return 
               String.IsNullOrEmpty(m_internalLocation) &&
               String.IsNullOrEmpty(m_addressLines) && 
               String.IsNullOrEmpty(m_postalBox) && 
               String.IsNullOrEmpty(m_town) && 
               String.IsNullOrEmpty(m_region) && 
               String.IsNullOrEmpty(m_postalCode) && 
               String.IsNullOrEmpty(m_country);
       }

    }
}
