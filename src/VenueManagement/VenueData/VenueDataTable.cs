/*
 * A typed DataTable for venues. The table defines five columns and overrides the row factory, so
 * every row it creates is a VenueDataTableRow whose properties read and write those columns by
 * name. Rows are made with NewVenueDataTableRow, filled through the properties and added with
 * AddVenueDataTableRow.
 */
using System;
using System.Data;

namespace ZalbeLor.VenueManagement.VenueData
{
    /// <summary>
    /// The operator's venues, one row each, as kept in the local data file.
    /// </summary>
    public class VenueDataTableDataTable : DataTable
    {
        public VenueDataTableDataTable() : base("VenueDataTable")
        {
            Columns.Add("Name", typeof (string));
            Columns.Add("VenueType", typeof (string));
            Columns.Add("Address", typeof (string));
            Columns.Add("Latitude", typeof (double));
            Columns.Add("Longitude", typeof (double));
        }

        public VenueDataTableRow NewVenueDataTableRow()
        {
            return (VenueDataTableRow) NewRow();
        }

        public void AddVenueDataTableRow(VenueDataTableRow row)
        {
            Rows.Add(row);
        }

        protected override Type GetRowType()
        {
            return typeof (VenueDataTableRow);
        }

        /// <summary>
        /// NewRow builds its rows through this override, which is why the cast in
        /// NewVenueDataTableRow cannot fail; GetRowType names the same type for the table's row
        /// arrays.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new VenueDataTableRow(builder);
        }
    }

    public class VenueDataTableRow : DataRow
    {
        internal VenueDataTableRow(DataRowBuilder builder) : base(builder)
        {
        }

        public string Name
        {
            // The getters cast the stored value, so reading a column still holding DBNull throws
            // InvalidCastException; for example, Name on a row whose name was never set.
            get { return (string) this["Name"]; }
            set { this["Name"] = value; }
        }

        public string VenueType
        {
            get { return (string) this["VenueType"]; }
            set { this["VenueType"] = value; }
        }

        public string Address
        {
            get { return (string) this["Address"]; }
            set { this["Address"] = value; }
        }

        public double Latitude
        {
            get { return (double) this["Latitude"]; }
            set { this["Latitude"] = value; }
        }

        public double Longitude
        {
            get { return (double) this["Longitude"]; }
            set { this["Longitude"] = value; }
        }
    }
}
