/*
 * A settings window that reads and writes the program's stored settings through Program.readIni
 * and Program.writeIni. On load it fills the shop, serial-port and receipt-type controls from the
 * SETTING section; picking a receipt type loads that type's own section into the receipt boxes.
 * Apply and Confirm both run apply, which writes shop and serial values under SETTING and the
 * receipt boxes under a section named after the selected type. Receipt types come from three comma
 * lists, ALL_POS_1 to ALL_POS_3, and a type counts as in use when it is in the USE_POS list with
 * the same number. Closing the window in any way calls Program.startParse.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Net;
using Newtonsoft.Json.Linq;

namespace QuasaTia
{
	public class FormMain : Form
	{
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.Panel panelShop;
		private System.Windows.Forms.Label labelShop;
		private System.Windows.Forms.Label labelShopId;
		private System.Windows.Forms.TextBox textBoxShopId;
		private System.Windows.Forms.TextBox textBoxShopTel;
		private System.Windows.Forms.Label labelShopTel;
		private System.Windows.Forms.Label labelShopAddress;
		private System.Windows.Forms.TextBox textBoxShopAddress;
		private System.Windows.Forms.Panel panelSerial;
		private System.Windows.Forms.Label labelSerial;
		private System.Windows.Forms.Label labelSerialPort;
		private System.Windows.Forms.ComboBox comboBoxSerialPort;
		private System.Windows.Forms.ComboBox comboBoxBitRate;
		private System.Windows.Forms.Label labelBitRate;
		private System.Windows.Forms.Panel panelReceipt;
		private System.Windows.Forms.Label labelReceipt;
		private System.Windows.Forms.Button buttonConfirm;
		private System.Windows.Forms.Label labelReceiptType;
		private System.Windows.Forms.ComboBox comboBoxReceiptType;
		private System.Windows.Forms.CheckBox checkBoxUse;
		private System.Windows.Forms.TextBox textBoxKeyword;
		private System.Windows.Forms.Label labelKeyword;
		private System.Windows.Forms.Label labelSearchBefore;
		private System.Windows.Forms.Label labelSearchAfter;
		private System.Windows.Forms.Label labelSearchPrice;
		private System.Windows.Forms.TextBox textBoxPriceAfter;
		private System.Windows.Forms.TextBox textBoxPriceBefore;
		private System.Windows.Forms.Label labelDescription;
		private System.Windows.Forms.TextBox textBoxPrepaid;
		private System.Windows.Forms.Label labelPrepaid;
		private System.Windows.Forms.TextBox textBoxCard;
		private System.Windows.Forms.Label labelCard;
		private System.Windows.Forms.CheckBox checkBoxAllPrepaid;
		private System.Windows.Forms.TextBox textBoxAddressDetailAfter;
		private System.Windows.Forms.TextBox textBoxAddressDetailBefore;
		private System.Windows.Forms.Label labelSearchAddressDetail;
		private System.Windows.Forms.TextBox textBoxAddressAfter;
		private System.Windows.Forms.TextBox textBoxAddressBefore;
		private System.Windows.Forms.Label labelSearchAddress;
		private System.Windows.Forms.TextBox textBoxTelAfter;
		private System.Windows.Forms.TextBox textBoxTelBefore;
		private System.Windows.Forms.Label labelSearchTel;
		private System.Windows.Forms.Label labelExcept;
		private System.Windows.Forms.TextBox textBoxExcept;
		/// <summary>
		/// Search radius in km; apply stores it only when it parses to a whole number from 1 to 20.
		/// </summary>
		private System.Windows.Forms.TextBox textBoxRadius;
		private System.Windows.Forms.Label labelRadius;
		private System.Windows.Forms.TextBox textBoxMemoAfter;
		private System.Windows.Forms.TextBox textBoxMemoBefore;
		private System.Windows.Forms.Label labelSearchMemo;

		/// <summary>
		/// Win32 profile-string calls that write and read one key of a section in an INI-format
		/// file given by path.
		/// </summary>
		[DllImport("kernel32")]
		private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

		/// <summary>
		/// Designer component container, released in Dispose when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FormMain()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Saves the form in a fixed order: shop values, radius, shop address, serial settings,
		/// then the selected receipt type. A failed address lookup returns early, so serial and
		/// receipt-type values after it are not saved on that call.
		/// </summary>
		private void apply()
		{
			// Empty shop code or telephone leaves the stored value as it was, so a field cannot be
			// cleared from here.
			if (this.textBoxShopId.Text.Length > 0)
			{
				Program.writeIni("SETTING", "SHOP_ID", this.textBoxShopId.Text);
			}
			if (this.textBoxShopTel.Text.Length > 0)
			{
				Program.writeIni("SETTING", "SHOP_TEL", this.textBoxShopTel.Text);
			}

			int nRadius = 0;
			// Example: "5" is stored, while "0", "25", "abc" and an empty box each show the range
			// message; saving then goes on with the next steps.
			if (this.textBoxRadius.Text.Length > 0 && int.TryParse(this.textBoxRadius.Text, out nRadius) && nRadius > 0 && nRadius <= 20)
			{
				Program.writeIni("SETTING", "RADIUS", this.textBoxRadius.Text);
			}
			else
			{
				MessageBox.Show("검색 반경은 1~20으로 입력해주세요.");
			}
			if (this.textBoxShopAddress.Text.Length > 0)
			{
				// Except where Program.isXP() is true, the address is looked up online and the
				// found address name, x and y replace the typed text. Otherwise the typed text is
				// stored and SHOP_GPS_X and SHOP_GPS_Y keep their old values.
				if (!Program.isXP())
				{
					JObject jsonAddress = getShopAddress(this.textBoxShopAddress.Text);
					if (jsonAddress == null)
					{
						return;
					}
					Program.writeIni("SETTING", "SHOP_ADDRESS", jsonAddress["address_name"].ToString());
					Program.writeIni("SETTING", "SHOP_GPS_X", jsonAddress["x"].ToString());
					Program.writeIni("SETTING", "SHOP_GPS_Y", jsonAddress["y"].ToString());
				}
				else
				{
					Program.writeIni("SETTING", "SHOP_ADDRESS", this.textBoxShopAddress.Text);
				}
			}
			// A port or bit rate is saved only when an item is selected in its list.
			if (this.comboBoxSerialPort.SelectedItem != null && this.comboBoxSerialPort.SelectedItem.ToString().Length > 0)
			{
				Program.writeIni("SETTING", "SERIAL_PORT", this.comboBoxSerialPort.SelectedItem.ToString());
			}
			if (this.comboBoxBitRate.SelectedItem != null && this.comboBoxBitRate.SelectedItem.ToString().Length > 0)
			{
				Program.writeIni("SETTING", "SERIAL_BIT_RATE", this.comboBoxBitRate.SelectedItem.ToString());
			}

			// With no type selected (index -1), no per-type value or USE_POS list is changed.
			if (this.comboBoxReceiptType.SelectedIndex != -1)
			{
				int nPos;
				// A type's use list is the one with the number of the ALL_POS list that names it;
				// names are compared whole, so a type whose name is part of another's does not match.
				if (Array.IndexOf(Program.readIni("SETTING", "ALL_POS_1").Split(','), this.comboBoxReceiptType.SelectedItem.ToString()) != -1)
				{
					nPos = 1;
				}
				else if (Array.IndexOf(Program.readIni("SETTING", "ALL_POS_2").Split(','), this.comboBoxReceiptType.SelectedItem.ToString()) != -1)
				{
					nPos = 2;
				}
				else
				{
					// A type found in neither of the first two lists uses list 3.
					nPos = 3;
				}
				string strPos = Program.readIni("SETTING", string.Format("USE_POS_{0}", nPos));

				if (this.checkBoxUse.Checked)
				{
					// Adding skips a name that is already present, so repeated Apply does not
					// duplicate it. Example: "A,B" plus "C" gives "A,B,C"; an empty list plus "C"
					// gives "C".
					if (Array.IndexOf(strPos.Split(','), this.comboBoxReceiptType.SelectedItem.ToString()) == -1)
					{
						if (strPos.Length == 0)
						{
							strPos += this.comboBoxReceiptType.SelectedItem.ToString();
						}
						else
						{
							strPos += "," + this.comboBoxReceiptType.SelectedItem.ToString();
						}
						Program.writeIni("SETTING", string.Format("USE_POS_{0}", nPos), strPos);
					}
				}
				else
				{
					// Only the whole name is removed, and the names left are joined again with commas.
					strPos = string.Join(",", Array.FindAll(strPos.Split(','), strType => strType != this.comboBoxReceiptType.SelectedItem.ToString()));
					// Empty entries survive the filter, so doubled commas are squeezed once.
					// Example: removing "B" from "A,,B,C" gives "A,,C", then "A,C".
					strPos = strPos.Replace(",,", ",");
					Program.writeIni("SETTING", string.Format("USE_POS_{0}", nPos), strPos);
				}

				// The flag is stored as "Y" or "N"; the selection handler ticks the box only for
				// exactly "Y".
				if (this.checkBoxAllPrepaid.Checked)
				{
					Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ALL_PREPAID", "Y");
				}
				else
				{
					Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ALL_PREPAID", "N");
				}
				// These keys are written even when empty, so clearing a box clears the stored
				// value for this type.
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "SEARCH_KEYWORD", this.textBoxKeyword.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "CARD_KEYWORD", this.textBoxCard.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "PREPAID_KEYWORD", this.textBoxPrepaid.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "EXCEPT_KEYWORD", this.textBoxExcept.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "PRICE_BEFORE", this.textBoxPriceBefore.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "PRICE_AFTER", this.textBoxPriceAfter.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "TEL_BEFORE", this.textBoxTelBefore.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "TEL_AFTER", this.textBoxTelAfter.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ADDRESS_BEFORE", this.textBoxAddressBefore.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ADDRESS_AFTER", this.textBoxAddressAfter.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ADDRESS_DETAIL_BEFORE", this.textBoxAddressDetailBefore.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ADDRESS_DETAIL_AFTER", this.textBoxAddressDetailAfter.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "MEMO_BEFORE", this.textBoxMemoBefore.Text);
				Program.writeIni(this.comboBoxReceiptType.SelectedItem.ToString(), "MEMO_AFTER", this.textBoxMemoAfter.Text);
			}
		}
	
		/// <summary>
		/// Fills the controls when the form loads; the receipt boxes stay as they are until a type
		/// is selected.
		/// </summary>
		private void FormMain_Load(object _sender, EventArgs _event)
		{
			// The designer gives these boxes no text, so appending yields just the stored value.
			this.textBoxShopId.Text += Program.readIni("SETTING", "SHOP_ID");
			this.textBoxShopTel.Text += Program.readIni("SETTING", "SHOP_TEL");
			this.textBoxRadius.Text += Program.readIni("SETTING", "RADIUS");
			this.textBoxShopAddress.Text += Program.readIni("SETTING", "SHOP_ADDRESS");

			// Ports are listed from those present on the machine now, so a saved port that is
			// absent cannot be selected.
			foreach (string strCOM in System.IO.Ports.SerialPort.GetPortNames())
			{
				this.comboBoxSerialPort.Items.Add(strCOM);
			}
			// FindString picks the first item that starts with the saved text, ignoring case, and
			// gives -1 when none does, leaving nothing selected.
			this.comboBoxSerialPort.SelectedIndex = this.comboBoxSerialPort.FindString(Program.readIni("SETTING", "SERIAL_PORT"));
			this.comboBoxBitRate.Items.Add("2400");
			this.comboBoxBitRate.Items.Add("4800");
			this.comboBoxBitRate.Items.Add("7200");
			this.comboBoxBitRate.Items.Add("9600");
			this.comboBoxBitRate.Items.Add("19200");
			this.comboBoxBitRate.Items.Add("38400");
			this.comboBoxBitRate.Items.Add("57600");
			this.comboBoxBitRate.Items.Add("115200");
			this.comboBoxBitRate.Items.Add("128000");
			this.comboBoxBitRate.SelectedIndex = this.comboBoxBitRate.FindString(Program.readIni("SETTING", "SERIAL_BIT_RATE"));

			// Clears any text and selection before the type names are added.
			this.comboBoxReceiptType.ResetText();  
			this.comboBoxReceiptType.SelectedIndex = -1;

			// Names from the three lists are added in list order. An empty list still splits into
			// one empty string, which becomes an empty item.
			foreach (string strType in Program.readIni("SETTING", "ALL_POS_1").Split(','))
			{
				this.comboBoxReceiptType.Items.Add(strType);
			}
			foreach (string strType in Program.readIni("SETTING", "ALL_POS_2").Split(','))
			{
				this.comboBoxReceiptType.Items.Add(strType);
			}
			foreach (string strType in Program.readIni("SETTING", "ALL_POS_3").Split(','))
			{
				this.comboBoxReceiptType.Items.Add(strType);
			}
		}

		/// <summary>
		/// Loads the selected type's settings into the receipt controls, replacing any unsaved
		/// edits made for the previous type.
		/// </summary>
		private void comboBoxReceiptType_SelectedIndexChanged(object _sender, EventArgs _event)
		{
			// The Use box is ticked if the whole name is in any of the three USE_POS lists, so a
			// list of "AB,C" does not tick it for a type named "A".
			if (Array.IndexOf(Program.readIni("SETTING", "USE_POS_1").Split(','), this.comboBoxReceiptType.SelectedItem.ToString()) != -1 || Array.IndexOf(Program.readIni("SETTING", "USE_POS_2").Split(','), this.comboBoxReceiptType.SelectedItem.ToString()) != -1 || Array.IndexOf(Program.readIni("SETTING", "USE_POS_3").Split(','), this.comboBoxReceiptType.SelectedItem.ToString()) != -1)
			{
				this.checkBoxUse.Checked = true;
			}
			else
			{
				this.checkBoxUse.Checked = false;
			}

			if (Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ALL_PREPAID").Equals("Y"))
			{
				this.checkBoxAllPrepaid.Checked = true;
			}
			else
			{
				this.checkBoxAllPrepaid.Checked = false;
			}
			// Each box gets the stored value for its key in the section named after the type.
			this.textBoxKeyword.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "SEARCH_KEYWORD");
			this.textBoxCard.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "CARD_KEYWORD");
			this.textBoxPrepaid.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "PREPAID_KEYWORD");
			this.textBoxExcept.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "EXCEPT_KEYWORD");
			this.textBoxPriceBefore.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "PRICE_BEFORE");
			this.textBoxPriceAfter.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "PRICE_AFTER");
			this.textBoxTelBefore.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "TEL_BEFORE");
			this.textBoxTelAfter.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "TEL_AFTER");
			this.textBoxAddressBefore.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ADDRESS_BEFORE");
			this.textBoxAddressAfter.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ADDRESS_AFTER");
			this.textBoxAddressDetailBefore.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ADDRESS_DETAIL_BEFORE");
			this.textBoxAddressDetailAfter.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "ADDRESS_DETAIL_AFTER");
			this.textBoxMemoBefore.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "MEMO_BEFORE");
			this.textBoxMemoAfter.Text = Program.readIni(this.comboBoxReceiptType.SelectedItem.ToString(), "MEMO_AFTER");
		}

		private void buttonApply_Click(object _sender, EventArgs _event)
		{
			apply();
		}

		/// <summary>
		/// Runs whenever the form closes, whichever way it is closed.
		/// </summary>
		private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Program.startParse();
		}

		/// <summary>
		/// This button is also the form's CancelButton, so pressing Escape runs this handler and
		/// saves the settings as well.
		/// </summary>
		private void buttonConfirm_Click(object _sender, EventArgs _event)
		{
			apply();
			Close();
			Program.startParse();
		}

		/// <summary>
		/// Sends a GET to the address-search path under the KAKAO_URL setting, with the address
		/// URL-escaped (for example "a b" becomes "a%20b"). It returns the first element of the
		/// reply's "documents" array. Any failure shows a message, is logged, and gives null.
		/// </summary>
		JObject getShopAddress(string _strShopAddress)
		{
			JObject json = null;
			try
			{
				WebRequest request = WebRequest.Create(string.Format("{0}/v2/local/search/address.json?query={1}", Program.readIni("SETTING", "KAKAO_URL"), Uri.EscapeDataString(_strShopAddress)));
				request.Headers["Authorization"] = "KakaoAK YOUR_KAKAO_REST_API_KEY";
				request.Credentials = CredentialCache.DefaultCredentials;
				WebResponse response = request.GetResponse();
				var stream = response.GetResponseStream();
				var reader = new System.IO.StreamReader(stream);
				var data = reader.ReadToEnd();
				response.Close();
				var jObject = JObject.Parse(data);
				// An empty "documents" array makes the index throw, which ends in the catch, so
				// null covers both errors and no match.
				JArray jArray = JArray.FromObject(jObject["documents"]);
				json = JObject.FromObject(jArray[0]);

			}
			catch (Exception e)
			{
				MessageBox.Show("매장 주소를 확인해주세요.");
				Program.log(string.Format("매장 주소 인식 실패 {0}", e));
			}
			return json;
		}

		/// <summary>
		/// Releases the designer components before the base form disposes its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and places every control and wires the event handlers: both button clicks, the
		/// type selection, Load and Closing. Layout is suspended while controls are added so it is
		/// calculated once at the end.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.buttonApply = new System.Windows.Forms.Button();
			this.panelShop = new System.Windows.Forms.Panel();
			this.textBoxRadius = new System.Windows.Forms.TextBox();
			this.labelRadius = new System.Windows.Forms.Label();
			this.textBoxShopAddress = new System.Windows.Forms.TextBox();
			this.labelShopAddress = new System.Windows.Forms.Label();
			this.textBoxShopTel = new System.Windows.Forms.TextBox();
			this.labelShopTel = new System.Windows.Forms.Label();
			this.textBoxShopId = new System.Windows.Forms.TextBox();
			this.labelShopId = new System.Windows.Forms.Label();
			this.labelShop = new System.Windows.Forms.Label();
			this.panelSerial = new System.Windows.Forms.Panel();
			this.comboBoxBitRate = new System.Windows.Forms.ComboBox();
			this.labelBitRate = new System.Windows.Forms.Label();
			this.comboBoxSerialPort = new System.Windows.Forms.ComboBox();
			this.labelSerialPort = new System.Windows.Forms.Label();
			this.labelSerial = new System.Windows.Forms.Label();
			this.panelReceipt = new System.Windows.Forms.Panel();
			this.textBoxExcept = new System.Windows.Forms.TextBox();
			this.labelExcept = new System.Windows.Forms.Label();
			this.textBoxPrepaid = new System.Windows.Forms.TextBox();
			this.labelPrepaid = new System.Windows.Forms.Label();
			this.textBoxCard = new System.Windows.Forms.TextBox();
			this.labelCard = new System.Windows.Forms.Label();
			this.checkBoxAllPrepaid = new System.Windows.Forms.CheckBox();
			this.textBoxAddressDetailAfter = new System.Windows.Forms.TextBox();
			this.textBoxAddressDetailBefore = new System.Windows.Forms.TextBox();
			this.labelSearchAddressDetail = new System.Windows.Forms.Label();
			this.textBoxAddressAfter = new System.Windows.Forms.TextBox();
			this.textBoxAddressBefore = new System.Windows.Forms.TextBox();
			this.labelSearchAddress = new System.Windows.Forms.Label();
			this.textBoxTelAfter = new System.Windows.Forms.TextBox();
			this.textBoxTelBefore = new System.Windows.Forms.TextBox();
			this.labelSearchTel = new System.Windows.Forms.Label();
			this.labelDescription = new System.Windows.Forms.Label();
			this.textBoxPriceAfter = new System.Windows.Forms.TextBox();
			this.textBoxPriceBefore = new System.Windows.Forms.TextBox();
			this.labelSearchBefore = new System.Windows.Forms.Label();
			this.labelSearchAfter = new System.Windows.Forms.Label();
			this.labelSearchPrice = new System.Windows.Forms.Label();
			this.textBoxKeyword = new System.Windows.Forms.TextBox();
			this.labelKeyword = new System.Windows.Forms.Label();
			this.checkBoxUse = new System.Windows.Forms.CheckBox();
			this.comboBoxReceiptType = new System.Windows.Forms.ComboBox();
			this.labelReceiptType = new System.Windows.Forms.Label();
			this.labelReceipt = new System.Windows.Forms.Label();
			this.buttonConfirm = new System.Windows.Forms.Button();
			this.textBoxMemoAfter = new System.Windows.Forms.TextBox();
			this.textBoxMemoBefore = new System.Windows.Forms.TextBox();
			this.labelSearchMemo = new System.Windows.Forms.Label();
			this.panelShop.SuspendLayout();
			this.panelSerial.SuspendLayout();
			this.panelReceipt.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonApply
			// 
			this.buttonApply.Location = new System.Drawing.Point(636, 462);
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Size = new System.Drawing.Size(75, 23);
			this.buttonApply.TabIndex = 7;
			this.buttonApply.Text = "적용";
			this.buttonApply.UseVisualStyleBackColor = true;
			this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
			// 
			// panelShop
			// 
			this.panelShop.Controls.Add(this.textBoxRadius);
			this.panelShop.Controls.Add(this.labelRadius);
			this.panelShop.Controls.Add(this.textBoxShopAddress);
			this.panelShop.Controls.Add(this.labelShopAddress);
			this.panelShop.Controls.Add(this.textBoxShopTel);
			this.panelShop.Controls.Add(this.labelShopTel);
			this.panelShop.Controls.Add(this.textBoxShopId);
			this.panelShop.Controls.Add(this.labelShopId);
			this.panelShop.Location = new System.Drawing.Point(13, 13);
			this.panelShop.Name = "panelShop";
			this.panelShop.Size = new System.Drawing.Size(779, 74);
			this.panelShop.TabIndex = 8;
			// 
			// textBoxRadius
			// 
			this.textBoxRadius.Location = new System.Drawing.Point(108, 38);
			this.textBoxRadius.Name = "textBoxRadius";
			this.textBoxRadius.Size = new System.Drawing.Size(112, 21);
			this.textBoxRadius.TabIndex = 15;
			// 
			// labelRadius
			// 
			this.labelRadius.AutoSize = true;
			this.labelRadius.Location = new System.Drawing.Point(10, 44);
			this.labelRadius.Name = "labelRadius";
			this.labelRadius.Size = new System.Drawing.Size(88, 12);
			this.labelRadius.TabIndex = 14;
			this.labelRadius.Text = "검색반경(km) :";
			// 
			// textBoxShopAddress
			// 
			this.textBoxShopAddress.Location = new System.Drawing.Point(548, 11);
			this.textBoxShopAddress.Name = "textBoxShopAddress";
			this.textBoxShopAddress.Size = new System.Drawing.Size(218, 21);
			this.textBoxShopAddress.TabIndex = 13;
			// 
			// labelShopAddress
			// 
			this.labelShopAddress.AutoSize = true;
			this.labelShopAddress.Location = new System.Drawing.Point(477, 17);
			this.labelShopAddress.Name = "labelShopAddress";
			this.labelShopAddress.Size = new System.Drawing.Size(65, 12);
			this.labelShopAddress.TabIndex = 12;
			this.labelShopAddress.Text = "매장 주소 :";
			// 
			// textBoxShopTel
			// 
			this.textBoxShopTel.Location = new System.Drawing.Point(332, 10);
			this.textBoxShopTel.Name = "textBoxShopTel";
			this.textBoxShopTel.Size = new System.Drawing.Size(129, 21);
			this.textBoxShopTel.TabIndex = 11;
			// 
			// labelShopTel
			// 
			this.labelShopTel.AutoSize = true;
			this.labelShopTel.Location = new System.Drawing.Point(236, 17);
			this.labelShopTel.Name = "labelShopTel";
			this.labelShopTel.Size = new System.Drawing.Size(89, 12);
			this.labelShopTel.TabIndex = 10;
			this.labelShopTel.Text = "매장 전화번호 :";
			// 
			// textBoxShopId
			// 
			this.textBoxShopId.Location = new System.Drawing.Point(108, 11);
			this.textBoxShopId.Name = "textBoxShopId";
			this.textBoxShopId.Size = new System.Drawing.Size(112, 21);
			this.textBoxShopId.TabIndex = 1;
			// 
			// labelShopId
			// 
			this.labelShopId.AutoSize = true;
			this.labelShopId.Location = new System.Drawing.Point(33, 17);
			this.labelShopId.Name = "labelShopId";
			this.labelShopId.Size = new System.Drawing.Size(65, 12);
			this.labelShopId.TabIndex = 0;
			this.labelShopId.Text = "매장 코드 :";
			// 
			// labelShop
			// 
			this.labelShop.AutoSize = true;
			this.labelShop.Location = new System.Drawing.Point(24, 9);
			this.labelShop.Name = "labelShop";
			this.labelShop.Size = new System.Drawing.Size(57, 12);
			this.labelShop.TabIndex = 9;
			this.labelShop.Text = "매장 정보";
			// 
			// panelSerial
			// 
			this.panelSerial.Controls.Add(this.comboBoxBitRate);
			this.panelSerial.Controls.Add(this.labelBitRate);
			this.panelSerial.Controls.Add(this.comboBoxSerialPort);
			this.panelSerial.Controls.Add(this.labelSerialPort);
			this.panelSerial.Location = new System.Drawing.Point(13, 95);
			this.panelSerial.Name = "panelSerial";
			this.panelSerial.Size = new System.Drawing.Size(779, 42);
			this.panelSerial.TabIndex = 10;
			// 
			// comboBoxBitRate
			// 
			this.comboBoxBitRate.FormattingEnabled = true;
			this.comboBoxBitRate.Location = new System.Drawing.Point(332, 12);
			this.comboBoxBitRate.Name = "comboBoxBitRate";
			this.comboBoxBitRate.Size = new System.Drawing.Size(129, 20);
			this.comboBoxBitRate.TabIndex = 12;
			// 
			// labelBitRate
			// 
			this.labelBitRate.AutoSize = true;
			this.labelBitRate.Location = new System.Drawing.Point(236, 17);
			this.labelBitRate.Name = "labelBitRate";
			this.labelBitRate.Size = new System.Drawing.Size(89, 12);
			this.labelBitRate.TabIndex = 12;
			this.labelBitRate.Text = "포트 전송속도 :";
			// 
			// comboBoxSerialPort
			// 
			this.comboBoxSerialPort.FormattingEnabled = true;
			this.comboBoxSerialPort.Location = new System.Drawing.Point(82, 12);
			this.comboBoxSerialPort.Name = "comboBoxSerialPort";
			this.comboBoxSerialPort.Size = new System.Drawing.Size(138, 20);
			this.comboBoxSerialPort.TabIndex = 12;
			// 
			// labelSerialPort
			// 
			this.labelSerialPort.AutoSize = true;
			this.labelSerialPort.Location = new System.Drawing.Point(11, 17);
			this.labelSerialPort.Name = "labelSerialPort";
			this.labelSerialPort.Size = new System.Drawing.Size(65, 12);
			this.labelSerialPort.TabIndex = 12;
			this.labelSerialPort.Text = "포트 번호 :";
			// 
			// labelSerial
			// 
			this.labelSerial.AutoSize = true;
			this.labelSerial.Location = new System.Drawing.Point(24, 91);
			this.labelSerial.Name = "labelSerial";
			this.labelSerial.Size = new System.Drawing.Size(69, 12);
			this.labelSerial.TabIndex = 11;
			this.labelSerial.Text = "시리얼 정보";
			// 
			// panelReceipt
			// 
			this.panelReceipt.Controls.Add(this.textBoxMemoAfter);
			this.panelReceipt.Controls.Add(this.textBoxMemoBefore);
			this.panelReceipt.Controls.Add(this.labelSearchMemo);
			this.panelReceipt.Controls.Add(this.textBoxExcept);
			this.panelReceipt.Controls.Add(this.labelExcept);
			this.panelReceipt.Controls.Add(this.textBoxPrepaid);
			this.panelReceipt.Controls.Add(this.labelPrepaid);
			this.panelReceipt.Controls.Add(this.textBoxCard);
			this.panelReceipt.Controls.Add(this.labelCard);
			this.panelReceipt.Controls.Add(this.checkBoxAllPrepaid);
			this.panelReceipt.Controls.Add(this.textBoxAddressDetailAfter);
			this.panelReceipt.Controls.Add(this.textBoxAddressDetailBefore);
			this.panelReceipt.Controls.Add(this.labelSearchAddressDetail);
			this.panelReceipt.Controls.Add(this.textBoxAddressAfter);
			this.panelReceipt.Controls.Add(this.textBoxAddressBefore);
			this.panelReceipt.Controls.Add(this.labelSearchAddress);
			this.panelReceipt.Controls.Add(this.textBoxTelAfter);
			this.panelReceipt.Controls.Add(this.textBoxTelBefore);
			this.panelReceipt.Controls.Add(this.labelSearchTel);
			this.panelReceipt.Controls.Add(this.labelDescription);
			this.panelReceipt.Controls.Add(this.textBoxPriceAfter);
			this.panelReceipt.Controls.Add(this.textBoxPriceBefore);
			this.panelReceipt.Controls.Add(this.labelSearchBefore);
			this.panelReceipt.Controls.Add(this.labelSearchAfter);
			this.panelReceipt.Controls.Add(this.labelSearchPrice);
			this.panelReceipt.Controls.Add(this.textBoxKeyword);
			this.panelReceipt.Controls.Add(this.labelKeyword);
			this.panelReceipt.Controls.Add(this.checkBoxUse);
			this.panelReceipt.Controls.Add(this.comboBoxReceiptType);
			this.panelReceipt.Controls.Add(this.labelReceiptType);
			this.panelReceipt.Location = new System.Drawing.Point(12, 148);
			this.panelReceipt.Name = "panelReceipt";
			this.panelReceipt.Size = new System.Drawing.Size(780, 299);
			this.panelReceipt.TabIndex = 12;
			// 
			// textBoxExcept
			// 
			this.textBoxExcept.Location = new System.Drawing.Point(633, 69);
			this.textBoxExcept.Name = "textBoxExcept";
			this.textBoxExcept.Size = new System.Drawing.Size(134, 21);
			this.textBoxExcept.TabIndex = 29;
			// 
			// labelExcept
			// 
			this.labelExcept.AutoSize = true;
			this.labelExcept.Location = new System.Drawing.Point(530, 72);
			this.labelExcept.Name = "labelExcept";
			this.labelExcept.Size = new System.Drawing.Size(101, 12);
			this.labelExcept.TabIndex = 28;
			this.labelExcept.Text = "전송제외 지시어 :";
			// 
			// textBoxPrepaid
			// 
			this.textBoxPrepaid.Location = new System.Drawing.Point(380, 69);
			this.textBoxPrepaid.Name = "textBoxPrepaid";
			this.textBoxPrepaid.Size = new System.Drawing.Size(134, 21);
			this.textBoxPrepaid.TabIndex = 27;
			// 
			// labelPrepaid
			// 
			this.labelPrepaid.AutoSize = true;
			this.labelPrepaid.Location = new System.Drawing.Point(285, 72);
			this.labelPrepaid.Name = "labelPrepaid";
			this.labelPrepaid.Size = new System.Drawing.Size(89, 12);
			this.labelPrepaid.TabIndex = 26;
			this.labelPrepaid.Text = "선결제 지시어 :";
			// 
			// textBoxCard
			// 
			this.textBoxCard.Location = new System.Drawing.Point(116, 67);
			this.textBoxCard.Name = "textBoxCard";
			this.textBoxCard.Size = new System.Drawing.Size(130, 21);
			this.textBoxCard.TabIndex = 25;
			// 
			// labelCard
			// 
			this.labelCard.AutoSize = true;
			this.labelCard.Location = new System.Drawing.Point(29, 72);
			this.labelCard.Name = "labelCard";
			this.labelCard.Size = new System.Drawing.Size(77, 12);
			this.labelCard.TabIndex = 24;
			this.labelCard.Text = "카드 지시어 :";
			// 
			// checkBoxAllPrepaid
			// 
			this.checkBoxAllPrepaid.AutoSize = true;
			this.checkBoxAllPrepaid.Location = new System.Drawing.Point(420, 14);
			this.checkBoxAllPrepaid.Name = "checkBoxAllPrepaid";
			this.checkBoxAllPrepaid.Size = new System.Drawing.Size(88, 16);
			this.checkBoxAllPrepaid.TabIndex = 20;
			this.checkBoxAllPrepaid.Text = "모두 선결제";
			this.checkBoxAllPrepaid.UseVisualStyleBackColor = true;
			// 
			// textBoxAddressDetailAfter
			// 
			this.textBoxAddressDetailAfter.Location = new System.Drawing.Point(440, 208);
			this.textBoxAddressDetailAfter.Name = "textBoxAddressDetailAfter";
			this.textBoxAddressDetailAfter.Size = new System.Drawing.Size(327, 21);
			this.textBoxAddressDetailAfter.TabIndex = 19;
			// 
			// textBoxAddressDetailBefore
			// 
			this.textBoxAddressDetailBefore.Location = new System.Drawing.Point(116, 208);
			this.textBoxAddressDetailBefore.Name = "textBoxAddressDetailBefore";
			this.textBoxAddressDetailBefore.Size = new System.Drawing.Size(311, 21);
			this.textBoxAddressDetailBefore.TabIndex = 18;
			// 
			// labelSearchAddressDetail
			// 
			this.labelSearchAddressDetail.AutoSize = true;
			this.labelSearchAddressDetail.Location = new System.Drawing.Point(7, 212);
			this.labelSearchAddressDetail.Name = "labelSearchAddressDetail";
			this.labelSearchAddressDetail.Size = new System.Drawing.Size(103, 12);
			this.labelSearchAddressDetail.TabIndex = 17;
			this.labelSearchAddressDetail.Text = "상세 주소(옵션) : ";
			// 
			// textBoxAddressAfter
			// 
			this.textBoxAddressAfter.Location = new System.Drawing.Point(440, 181);
			this.textBoxAddressAfter.Name = "textBoxAddressAfter";
			this.textBoxAddressAfter.Size = new System.Drawing.Size(327, 21);
			this.textBoxAddressAfter.TabIndex = 16;
			// 
			// textBoxAddressBefore
			// 
			this.textBoxAddressBefore.Location = new System.Drawing.Point(116, 181);
			this.textBoxAddressBefore.Name = "textBoxAddressBefore";
			this.textBoxAddressBefore.Size = new System.Drawing.Size(311, 21);
			this.textBoxAddressBefore.TabIndex = 15;
			// 
			// labelSearchAddress
			// 
			this.labelSearchAddress.AutoSize = true;
			this.labelSearchAddress.Location = new System.Drawing.Point(41, 185);
			this.labelSearchAddress.Name = "labelSearchAddress";
			this.labelSearchAddress.Size = new System.Drawing.Size(69, 12);
			this.labelSearchAddress.TabIndex = 14;
			this.labelSearchAddress.Text = "고객 주소 : ";
			// 
			// textBoxTelAfter
			// 
			this.textBoxTelAfter.Location = new System.Drawing.Point(440, 154);
			this.textBoxTelAfter.Name = "textBoxTelAfter";
			this.textBoxTelAfter.Size = new System.Drawing.Size(327, 21);
			this.textBoxTelAfter.TabIndex = 13;
			// 
			// textBoxTelBefore
			// 
			this.textBoxTelBefore.Location = new System.Drawing.Point(116, 154);
			this.textBoxTelBefore.Name = "textBoxTelBefore";
			this.textBoxTelBefore.Size = new System.Drawing.Size(311, 21);
			this.textBoxTelBefore.TabIndex = 12;
			// 
			// labelSearchTel
			// 
			this.labelSearchTel.AutoSize = true;
			this.labelSearchTel.Location = new System.Drawing.Point(17, 158);
			this.labelSearchTel.Name = "labelSearchTel";
			this.labelSearchTel.Size = new System.Drawing.Size(93, 12);
			this.labelSearchTel.TabIndex = 11;
			this.labelSearchTel.Text = "고객 전화번호 : ";
			// 
			// labelDescription
			// 
			this.labelDescription.AutoSize = true;
			this.labelDescription.Location = new System.Drawing.Point(14, 272);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(358, 12);
			this.labelDescription.TabIndex = 10;
			this.labelDescription.Text = "* 파일의 끝은 EOF, 주소 다음은 BH_AD, 전화번호 다음은 BH_TL";
			// 
			// textBoxPriceAfter
			// 
			this.textBoxPriceAfter.Location = new System.Drawing.Point(440, 127);
			this.textBoxPriceAfter.Name = "textBoxPriceAfter";
			this.textBoxPriceAfter.Size = new System.Drawing.Size(327, 21);
			this.textBoxPriceAfter.TabIndex = 9;
			// 
			// textBoxPriceBefore
			// 
			this.textBoxPriceBefore.Location = new System.Drawing.Point(116, 127);
			this.textBoxPriceBefore.Name = "textBoxPriceBefore";
			this.textBoxPriceBefore.Size = new System.Drawing.Size(311, 21);
			this.textBoxPriceBefore.TabIndex = 8;
			// 
			// labelSearchBefore
			// 
			this.labelSearchBefore.AutoSize = true;
			this.labelSearchBefore.Location = new System.Drawing.Point(229, 110);
			this.labelSearchBefore.Name = "labelSearchBefore";
			this.labelSearchBefore.Size = new System.Drawing.Size(69, 12);
			this.labelSearchBefore.TabIndex = 7;
			this.labelSearchBefore.Text = "이전 문자열";
			// 
			// labelSearchAfter
			// 
			this.labelSearchAfter.AutoSize = true;
			this.labelSearchAfter.Location = new System.Drawing.Point(566, 110);
			this.labelSearchAfter.Name = "labelSearchAfter";
			this.labelSearchAfter.Size = new System.Drawing.Size(69, 12);
			this.labelSearchAfter.TabIndex = 6;
			this.labelSearchAfter.Text = "이후 문자열";
			// 
			// labelSearchPrice
			// 
			this.labelSearchPrice.AutoSize = true;
			this.labelSearchPrice.Location = new System.Drawing.Point(41, 131);
			this.labelSearchPrice.Name = "labelSearchPrice";
			this.labelSearchPrice.Size = new System.Drawing.Size(69, 12);
			this.labelSearchPrice.TabIndex = 5;
			this.labelSearchPrice.Text = "받을 금액 : ";
			// 
			// textBoxKeyword
			// 
			this.textBoxKeyword.Location = new System.Drawing.Point(116, 37);
			this.textBoxKeyword.Name = "textBoxKeyword";
			this.textBoxKeyword.Size = new System.Drawing.Size(651, 21);
			this.textBoxKeyword.TabIndex = 4;
			// 
			// labelKeyword
			// 
			this.labelKeyword.AutoSize = true;
			this.labelKeyword.Location = new System.Drawing.Point(57, 42);
			this.labelKeyword.Name = "labelKeyword";
			this.labelKeyword.Size = new System.Drawing.Size(49, 12);
			this.labelKeyword.TabIndex = 3;
			this.labelKeyword.Text = "검색어 :";
			// 
			// checkBoxUse
			// 
			this.checkBoxUse.AutoSize = true;
			this.checkBoxUse.Location = new System.Drawing.Point(331, 14);
			this.checkBoxUse.Name = "checkBoxUse";
			this.checkBoxUse.Size = new System.Drawing.Size(48, 16);
			this.checkBoxUse.TabIndex = 2;
			this.checkBoxUse.Text = "사용";
			this.checkBoxUse.UseVisualStyleBackColor = true;
			// 
			// comboBoxReceiptType
			// 
			this.comboBoxReceiptType.FormattingEnabled = true;
			this.comboBoxReceiptType.Location = new System.Drawing.Point(116, 11);
			this.comboBoxReceiptType.Name = "comboBoxReceiptType";
			this.comboBoxReceiptType.Size = new System.Drawing.Size(182, 20);
			this.comboBoxReceiptType.TabIndex = 1;
			this.comboBoxReceiptType.SelectedIndexChanged += new System.EventHandler(this.comboBoxReceiptType_SelectedIndexChanged);
			// 
			// labelReceiptType
			// 
			this.labelReceiptType.AutoSize = true;
			this.labelReceiptType.Location = new System.Drawing.Point(29, 15);
			this.labelReceiptType.Name = "labelReceiptType";
			this.labelReceiptType.Size = new System.Drawing.Size(77, 12);
			this.labelReceiptType.TabIndex = 0;
			this.labelReceiptType.Text = "영수증 종류 :";
			// 
			// labelReceipt
			// 
			this.labelReceipt.AutoSize = true;
			this.labelReceipt.Location = new System.Drawing.Point(24, 143);
			this.labelReceipt.Name = "labelReceipt";
			this.labelReceipt.Size = new System.Drawing.Size(69, 12);
			this.labelReceipt.TabIndex = 0;
			this.labelReceipt.Text = "영수증 정보";
			// 
			// buttonConfirm
			// 
			this.buttonConfirm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonConfirm.Location = new System.Drawing.Point(717, 462);
			this.buttonConfirm.Name = "buttonConfirm";
			this.buttonConfirm.Size = new System.Drawing.Size(75, 23);
			this.buttonConfirm.TabIndex = 13;
			this.buttonConfirm.Text = "확인";
			this.buttonConfirm.UseVisualStyleBackColor = true;
			this.buttonConfirm.Click += new System.EventHandler(this.buttonConfirm_Click);
			// 
			// textBoxMemoAfter
			// 
			this.textBoxMemoAfter.Location = new System.Drawing.Point(440, 235);
			this.textBoxMemoAfter.Name = "textBoxMemoAfter";
			this.textBoxMemoAfter.Size = new System.Drawing.Size(327, 21);
			this.textBoxMemoAfter.TabIndex = 32;
			// 
			// textBoxMemoBefore
			// 
			this.textBoxMemoBefore.Location = new System.Drawing.Point(116, 235);
			this.textBoxMemoBefore.Name = "textBoxMemoBefore";
			this.textBoxMemoBefore.Size = new System.Drawing.Size(311, 21);
			this.textBoxMemoBefore.TabIndex = 31;
			// 
			// labelSearchMemo
			// 
			this.labelSearchMemo.AutoSize = true;
			this.labelSearchMemo.Location = new System.Drawing.Point(35, 239);
			this.labelSearchMemo.Name = "labelSearchMemo";
			this.labelSearchMemo.Size = new System.Drawing.Size(75, 12);
			this.labelSearchMemo.TabIndex = 30;
			this.labelSearchMemo.Text = "메모(옵션) : ";
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonConfirm;
			this.ClientSize = new System.Drawing.Size(804, 499);
			this.Controls.Add(this.buttonConfirm);
			this.Controls.Add(this.labelReceipt);
			this.Controls.Add(this.panelReceipt);
			this.Controls.Add(this.labelSerial);
			this.Controls.Add(this.panelSerial);
			this.Controls.Add(this.labelShop);
			this.Controls.Add(this.buttonApply);
			this.Controls.Add(this.panelShop);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(820, 500);
			this.Name = "FormMain";
			this.Text = "QuasaTia";
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
			this.panelShop.ResumeLayout(false);
			this.panelShop.PerformLayout();
			this.panelSerial.ResumeLayout(false);
			this.panelSerial.PerformLayout();
			this.panelReceipt.ResumeLayout(false);
			this.panelReceipt.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
