/*
 * Shows a monthly grid of test results from the PivotedResults stored procedure, coloring each day
 * cell by its status code and giving it a tooltip read from the report tables. Page_Load fills the
 * month box, and btnRefresh_Click parses it, fetches the data through sqlTestResultsData and binds
 * it to dataMonthly. The refresh also stores "year;month" in the grid's ID. ChangeRowColor reads
 * that ID back while rows are bound, so the ID must be set before DataBind runs.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Data;


namespace WFT
{
    public class sqlTestResultsData
    {
        /// <summary>
        /// Runs PivotedResults with the year, month and name pattern and returns its first result
        /// set as a DataTable. If "connStr" is missing from the configuration, the indexer returns
        /// null and reading ConnectionString throws before any query runs. Query errors close the
        /// connection and are thrown again to the caller, and finally disposes the connection on
        /// every path.
        /// </summary>
        public static DataTable
    GetTestResultsData(int pYear, int pMonth, string pCrNamePattern)
        {
            SqlConnection myConnection = new
                SqlConnection(ConfigurationManager.ConnectionStrings["connStr"].ConnectionString);

            SqlCommand myCommand = new SqlCommand();
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = "PivotedResults";

            myCommand.Parameters.Add(
                new SqlParameter("@pYear", pYear));
            myCommand.Parameters.Add(
                new SqlParameter("@pMonth", pMonth));
            myCommand.Parameters.Add(
                new SqlParameter("@pCrNamePattern", pCrNamePattern));
            myCommand.Connection = myConnection;
            

            DataTable myDataTable = new DataTable();
            SqlDataAdapter myDataAdapter = new SqlDataAdapter();

            myCommand.CommandType = CommandType.StoredProcedure;

            try
            {
                myConnection.Open();
                myDataAdapter.SelectCommand = myCommand;
                // Fill builds the table's columns from the result set, so the caller sees whatever
                // columns the procedure returns.
                myDataAdapter.Fill(myDataTable);
                myConnection.Close();
                return myDataTable;
            }
            catch (Exception ex)
            {
                myConnection.Close();
                throw ex;
            }
            finally
            {
                myConnection.Close();
                myConnection.Dispose();
            }
        }
    }
    /// <summary>
    /// Page with a month box, a pattern box, a refresh button, the result grid and a message label.
    /// The fields below are bound to the page's markup controls of the same names.
    /// </summary>
    public class Default : System.Web.UI.Page
    {
        protected Panel Panel1;
        protected HtmlForm form1;
        protected Button btnRefresh;
        protected TextBox dpMonthYear;
        protected TextBox CRPattern;
        protected Panel Panel3;
        protected Label lblNoData;
        protected GridView dataMonthly;
        protected Panel Panel4;

        /// <summary>
        /// Runs on every request, postbacks included. It only writes the month box when it is
        /// empty, so a month the user typed survives the postback that the button causes.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            string year = DateTime.Now.ToString("yyyy");
            string month = DateTime.Now.ToString("MM");
            // A null Text counts as empty through the ?? "" fallback.
            if ((dpMonthYear.Text ?? "") == "")
            {
                // Builds "MM-yyyy", the layout btnRefresh_Click reads.
                dpMonthYear.Text = month + "-" + year;
            }
        }
        protected void btnRefresh_Click(object sender, System.EventArgs e)
        {
            string dateStr = dpMonthYear.Text;
            int year, month;
            // Expects "MM-yyyy" as written by Page_Load, or the month without its leading zero
            // ("3-2024" gives month 3, year 2024); other text shows a message instead of a grid.
            DateTime date;
            if (!DateTime.TryParseExact(dateStr, "M-yyyy", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out date))
            {
                dataMonthly.Visible = false;
                lblNoData.Visible = true;
                lblNoData.Text = "Enter the month as MM-yyyy";
                return;
            }
            // The pattern goes to the procedure unchanged, even when it is empty.
            var crPattern = CRPattern.Text;
            year = date.Year;
            month = date.Month;
            try
            {
                DataTable myDataTable = sqlTestResultsData.
                    GetTestResultsData(year, month, crPattern);
                // With generated columns and declared columns cleared, the grid shows exactly the
                // DataTable's columns. ChangeRowColor reads each day's header text from them.
                dataMonthly.AutoGenerateColumns = true;
                dataMonthly.Columns.Clear();
                dataMonthly.DataSource = myDataTable;
                // Saves year and month for ChangeRowColor, which splits on ';'. For example, 2024
                // and 3 give "2024;3", so the later lookup gets y "2024" and m "3" with no leading
                // zero.
                dataMonthly.ID = year.ToString() + ";" + month.ToString();
                if (myDataTable.Rows.Count > 0)
                {
                    dataMonthly.Visible = true;
                    lblNoData.Visible = false;
                    // Uses the server's current culture for the month name, for example "March
                    // 2024" under English. The label is hidden in this branch, so this text is not
                    // shown.
                    lblNoData.Text = "Daily results for " + System.Globalization.CultureInfo.CurrentCulture
            .DateTimeFormat.GetMonthName(month) + " " + year.ToString();
                    dataMonthly.DataBind();
                }
                else
                {
                    dataMonthly.Visible = false;
                    lblNoData.Visible = true;
                    lblNoData.Text = "No results for " + System.Globalization.CultureInfo.CurrentCulture
            .DateTimeFormat.GetMonthName(month) + " " + year.ToString();
                    // Binding the empty table too replaces any rows from an earlier refresh.
                    dataMonthly.DataBind();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Decorates one grid row as it is bound. Columns from index 3 on are read as day cells
        /// holding int status codes. Column 0 is read as the webflow name, column 2 as the section,
        /// and each day's column header as the day. Every non-null, non-negative code gets a CSS
        /// class, and the codes listed below also get a color and a symbol. Each such cell then
        /// gets a tooltip from a separate database query.
        /// </summary>
        protected void ChangeRowColor(object sender,
        System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            
            try {
                // Header and footer rows have no DataItem, so they are left alone.
                if (e.Row.DataItem != null && ((DataRowView)e.Row.DataItem).Row.ItemArray.Length != 0)
                {
                    var length = ((DataRowView)e.Row.DataItem).Row.ItemArray.Length;
                    for (int i = 3; i < length; i++)
                    {
                        // The (int) cast requires the value to be a boxed int. Any other type
                        // throws InvalidCastException, the outer catch takes it, and the rest of
                        // that row's cells are skipped.
                        if (((DataRowView)e.Row.DataItem).Row.ItemArray[i] != DBNull.Value &&
                            (int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] >= 0)
                        {
                            var day = ((DataControlFieldCell)(e.Row.Cells[i])).ContainingField.HeaderText;
                            var FT = ((DataRowView)e.Row.DataItem).Row.ItemArray[0].ToString().Trim();
                            var TM_Sect = ((DataRowView)e.Row.DataItem).Row.ItemArray[2].ToString().Trim();
                            // Depends on btnRefresh_Click having set the ID to "year;month".
                            // Otherwise parameters[1] is out of range, and the outer catch ends
                            // this row.
                            string[] parameters = dataMonthly.ID.Split(';');
                            string y = parameters[0];
                            string m = parameters[1];

                            // status carries the status code into the report query; a status not
                            // matched below keeps 2 and still triggers a lookup with that value.
                            int status = 2;
                            // Codes 100 and 0 get class "imageReport". Codes 1, 13, 37, 87, 107
                            // and 207 get "badReport". Any other non-negative code keeps status 2
                            // and has no class or color set.
                            if ((int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] == 100)
                            {
            
                                e.Row.Cells[i].Attributes.Add("class", "imageReport");
                                status = 100;
                
                                e.Row.Cells[i].BackColor = System.Drawing.Color.Bisque;
                                e.Row.Cells[i].Text = "\u00AD\u00AD\u00A9";
                            }
                            else if ((int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] == 1)
                            {
                                e.Row.Cells[i].Attributes.Add("class", "badReport");
                                status = 1;
                                e.Row.Cells[i].BackColor = System.Drawing.Color.DarkSalmon;
                                e.Row.Cells[i].Text = "?";
                            }
                            else if ((int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] == 13)
                            {
                                e.Row.Cells[i].Attributes.Add("class", "badReport");
                                status = 13;
                                e.Row.Cells[i].BackColor = System.Drawing.Color.DarkSalmon;
                                e.Row.Cells[i].Text = "X";
                            }
                            else if ((int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] == 37)
                            {
                                e.Row.Cells[i].Attributes.Add("class", "badReport");
                                status = 37;
                                e.Row.Cells[i].BackColor = System.Drawing.Color.Khaki;
                                e.Row.Cells[i].Text = "i";
                            }
                            else if ((int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] == 87)
                            {
                                e.Row.Cells[i].Attributes.Add("class", "badReport");
                                status = 87;
                                e.Row.Cells[i].BackColor = System.Drawing.Color.Khaki;
                                e.Row.Cells[i].Text = "c";
                            }
                            else if ((int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] == 107)
                            {
                                e.Row.Cells[i].Attributes.Add("class", "badReport");
                                status = 107;
                                e.Row.Cells[i].BackColor = System.Drawing.Color.CornflowerBlue;
                                e.Row.Cells[i].Text = " ";
                            }
                            else if ((int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] == 207)
                            {
                                e.Row.Cells[i].Attributes.Add("class", "badReport");
                                status = 207;                
                                e.Row.Cells[i].BackColor = System.Drawing.Color.PaleGreen;
                                e.Row.Cells[i].Text = "?";
                            }
                            else if ((int)((DataRowView)e.Row.DataItem).Row.ItemArray[i] == 0)
                            {
                                e.Row.Cells[i].Attributes.Add("class", "imageReport");
                                status = 0;
                                e.Row.Cells[i].BackColor = System.Drawing.Color.PaleGreen;
                                e.Row.Cells[i].Text = " ";
                            }
                            
                            // Opens a new connection for each decorated cell, so a month grid
                            // makes one query per filled day cell.
                            string connString = ConfigurationManager.ConnectionStrings["connStr"].ConnectionString;
                            // Finds one report whose ShortReport entry matches the webflow,
                            // section, day, year and month and has this status as IsChanged.
                            // Creation dates are matched by casting CreationDate to varchar and
                            // comparing it with FullDate.
                            SqlCommand myCommand = new SqlCommand("SELECT Top 1 Report FROM Reports r inner join ShortReport s on (r.WebflowName = s.WebflowName) AND (r.SectionName = s.SectionName) AND (CAST(r.CreationDate AS varchar)  = s.FullDate) WHERE s.WebflowName = @FT and s.SectionName = @TM_Sect and r.IsChanged = @k and s.cD = @day and s.cY = @y and  s.cM = @m", new SqlConnection(connString));
                            myCommand.Parameters.AddWithValue("@FT", FT);
                            myCommand.Parameters.AddWithValue("@TM_Sect", TM_Sect);
                            // The status is sent as text, for example "13", not as an int.
                            myCommand.Parameters.AddWithValue("@k", status.ToString());
                            myCommand.Parameters.AddWithValue("@day", (object)day ?? DBNull.Value);
                            myCommand.Parameters.AddWithValue("@y", y);
                            myCommand.Parameters.AddWithValue("@m", m);
                            myCommand.Connection.Open();
                            string toolTipText = "";
                            
                            try {
                                // ExecuteScalar returns null when no row matches. Calling ToString
                                // on it then throws NullReferenceException, which is caught here,
                                // and the tooltip stays empty.
                                toolTipText = myCommand.ExecuteScalar().ToString();
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine(exc.ToString());
                            }
                            e.Row.Cells[i].ToolTip = toolTipText;
                            myCommand.Connection.Close();
                        }
                    }

                }
                

            } catch (Exception exc)
            {
                // Errors from a row are only written to the console, and the row is still rendered
                // with any cells decorated before the failure.
                Console.WriteLine(exc.ToString());
            }
           
            
        }

        
        /// <summary>
        /// Click handler that only writes a fixed text to the console and does not change the page.
        /// </summary>
        protected void ln_Click(object sender, EventArgs e)
        {
            Console.WriteLine("AAA");
        }
        
    }
}
