/*
 * Shows a modal dialog that collects the settings for one scraping task and hands them back as a
 * new ScraperTask. The constructor builds the controls, adds a red demo banner and shifts the
 * layout down to make room for it, locks the FTP and schedule sections, and then copies any given
 * task into the controls. The two CheckedChanged handlers undo any attempt to tick FTP or
 * scheduling. The start button checks the four text fields, then builds ResultTask with FTP and
 * scheduling always off, keeping the old Id when a task was passed in. The caller reads ResultTask
 * after the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AllegroScraperApp.Models;

namespace AllegroScraperApp.Forms
{
    /// <summary>
    /// Every control field is created in InitializeComponent except the three demo labels, so no
    /// control may be touched before that call.
    /// </summary>
    public class ScraperConfigForm : Form
    {
        // Pola
        private ScraperTask _task;
        /// <summary>
        /// Copied into IsUpdateTask of the result. The constructor only ever sets it to false, so
        /// every produced task is marked as not an update.
        /// </summary>
        private bool _isUpdateMode;

        // Kontrolki DEMO
        private Label lblDemoInfo;
        /// <summary>
        /// Created in SetupDemoLabels rather than InitializeComponent, and added inside grpFtp and
        /// grpSchedule instead of the form itself.
        /// </summary>
        private Label lblFtpDemo;
        private Label lblScheduleDemo;

        // Pozostałe pola
        private System.ComponentModel.IContainer components;
        private TextBox txtTaskName;
        private TextBox txtStoreUrl;
        private TextBox txtCsvPath;
        private TextBox txtImagesFolder;
        private CheckBox chkIncludeTitle;
        private CheckBox chkIncludeProducer;
        private CheckBox chkIncludeMainImage;
        private CheckBox chkIncludeGalleryImages;
        private CheckBox chkIncludePriceBrutto;
        private CheckBox chkIncludePriceWithDelivery;
        private CheckBox chkIncludeProductUrl;
        private CheckBox chkIncludeStockQuantity;
        private CheckBox chkIncludeParameters;
        private CheckBox chkIncludeDescriptionHtml;
        private CheckBox chkIncludeCategory;
        private CheckBox chkUsePriceWithDelivery;
        private CheckBox chkEnableFtp;
        private TextBox txtFtpHost;
        private TextBox txtFtpPort;
        private TextBox txtFtpUsername;
        private TextBox txtFtpPassword;
        private TextBox txtFtpFolder;
        private TextBox txtFtpDomain;
        private CheckBox chkEnableSchedule;
        private NumericUpDown numScheduleInterval;
        private Button btnStart;
        private Button btnCancel;
        private Label lblTaskName;
        private Label lblStoreUrl;
        private Label lblCsvPath;
        private Label lblImagesFolder;
        private Label lblOptions;
        private Label lblFtp;
        private Label lblSchedule;
        private Button btnBrowseCsv;
        private Button btnBrowseImagesFolder;
        private GroupBox grpOptions;
        private GroupBox grpFtp;
        private GroupBox grpSchedule;
        private Panel panelButtons;

        /// <summary>
        /// Stays null until the start button passes validation. A cancelled or window-closed dialog
        /// leaves it null, so callers should check DialogResult before reading it.
        /// </summary>
        public ScraperTask ResultTask { get; private set; }

        /// <summary>
        /// Order matters here. InitializeComponent must create the controls before SetupDemoLabels
        /// moves them and adds labels to the group boxes. LoadTaskData runs last so its own lock is
        /// the final word on the check boxes. A null existingTask gives a blank form with designer
        /// defaults.
        /// </summary>
        public ScraperConfigForm(ScraperTask existingTask = null)
        {
            _task = existingTask;
            _isUpdateMode = false; // ZAWSZE false w wersji demo

            InitializeComponent();

            // DEMO ograniczenia
            SetupDemoLabels();

            // Wyłącz FTP i harmonogram w DEMO
            chkEnableFtp.Enabled = false;
            chkEnableFtp.Checked = false;
            chkEnableSchedule.Enabled = false;
            chkEnableSchedule.Checked = false;
            // The designer already disables the FTP text boxes; of these inputs only
            // numScheduleInterval starts enabled there.
            txtFtpHost.Enabled = false;
            txtFtpPort.Enabled = false;
            txtFtpUsername.Enabled = false;
            txtFtpPassword.Enabled = false;
            txtFtpFolder.Enabled = false;
            txtFtpDomain.Enabled = false;
            numScheduleInterval.Enabled = false;

            LoadTaskData();
        }

        // DEMO ograniczenia
        private void SetupDemoLabels()
        {
            // Główny komunikat DEMO
            lblDemoInfo = new Label
            {
                Text = "WERSJA DEMO Z OGRANICZENIAMI: MOŻLIWOŚĆ POBRANIA TYLKO DWÓCH PIERWSZYCH PRODUKTÓW. KUP LICENCJĘ NA STRONIE WWW.TALVEREL.EXAMPLE I KORZYSTAJ BEZ OGRANICZEŃ.",
                ForeColor = Color.Red,
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                AutoSize = false,
                Width = 750,
                Height = 50,
                Location = new Point(12, 12),
                TextAlign = ContentAlignment.MiddleLeft,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };

            // Dodaj do formularza
            this.Controls.Add(lblDemoInfo);
            // Puts the banner at the top of the z-order so it draws over anything it overlaps,
            // since it was added after the designer controls.
            lblDemoInfo.BringToFront();

            // PRZESUŃ WSZYSTKIE KONTROLKI W DÓŁ
            foreach (Control control in this.Controls)
            {
                // Moves each top-level control except the banner and panels down 60 px, so content
                // starting near y=12 clears the 50 px banner. For example, lblTaskName goes from
                // 15 to 75, just below the banner's bottom edge at 62.
                if (control != lblDemoInfo && control != panelButtons && !(control is Panel))
                {
                    control.Top += 60;
                }
            }

            // Przesuń GroupBox'y
            foreach (Control control in this.Controls)
            {
                if (control is GroupBox grp)
                {
                    grp.Top += 60;
                }
            }

            // Zwiększ wysokość formularza
            this.Height += 100;
            panelButtons.Top += 60;

            // Oznacz FTP jako DEMO
            lblFtpDemo = new Label
            {
                Text = "⚠️ WERSJA DEMO! OPCJA NIEDOSTĘPNA",
                ForeColor = Color.OrangeRed,
                Font = new Font("Segoe UI", 8, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(120, 25)
            };
            // Placed at x=120 on the same row as chkEnableFtp, which starts at x=15 and is 95 px
            // wide, so the warning sits just right of it.
            grpFtp.Controls.Add(lblFtpDemo);

            // Oznacz harmonogram jako DEMO
            lblScheduleDemo = new Label
            {
                Text = "⚠️ WERSJA DEMO! OPCJA NIEDOSTĘPNA",
                ForeColor = Color.OrangeRed,
                Font = new Font("Segoe UI", 8, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(15, 50)
            };
            // Placed at y=50, one row under the schedule check box at y=25, inside the 80 px tall
            // group.
            grpSchedule.Controls.Add(lblScheduleDemo);

            // Wysokość harmonogramu (nieaktywny)
            grpSchedule.Height = 80;
        }

        /// <summary>
        /// Copies the existing task into the controls only when one was given. It then always
        /// applies the demo title, button text and check box lock.
        /// </summary>
        private void LoadTaskData()
        {
            if (_task != null)
            {
                // Options is read without a null check, so a task passed in must carry a non-null
                // Options. FtpSettings is optional; when it is null, the FTP boxes keep designer
                // values such as port 21.
                txtTaskName.Text = _task.Name;
                txtStoreUrl.Text = _task.StoreUrl;
                txtCsvPath.Text = _task.CsvFilePath;
                txtImagesFolder.Text = _task.ImagesFolderPath;

                // Opcje pobierania
                chkIncludeTitle.Checked = _task.Options.IncludeTitle;
                chkIncludeProducer.Checked = _task.Options.IncludeProducer;
                chkIncludeMainImage.Checked = _task.Options.IncludeMainImage;
                chkIncludeGalleryImages.Checked = _task.Options.IncludeGalleryImages;
                chkIncludePriceBrutto.Checked = _task.Options.IncludePriceBrutto;
                chkIncludePriceWithDelivery.Checked = _task.Options.IncludePriceBruttoWithDelivery;
                chkIncludeProductUrl.Checked = _task.Options.IncludeProductUrl;
                chkIncludeStockQuantity.Checked = _task.Options.IncludeStockQuantity;
                chkIncludeParameters.Checked = _task.Options.IncludeParameters;
                chkIncludeDescriptionHtml.Checked = _task.Options.IncludeDescriptionHtml;
                chkIncludeCategory.Checked = _task.Options.IncludeCategory;
                chkUsePriceWithDelivery.Checked = _task.Options.UsePriceWithDelivery;

                // FTP
                if (_task.FtpSettings != null)
                {
                    chkEnableFtp.Checked = _task.FtpSettings.Enabled;
                    txtFtpHost.Text = _task.FtpSettings.Host;
                    txtFtpPort.Text = _task.FtpSettings.Port.ToString();
                    txtFtpUsername.Text = _task.FtpSettings.Username;
                    txtFtpPassword.Text = _task.FtpSettings.Password;
                    txtFtpFolder.Text = _task.FtpSettings.RemoteFolder;
                    txtFtpDomain.Text = _task.FtpSettings.DomainUrl;
                }

                // Harmonogram
                chkEnableSchedule.Checked = _task.IsScheduled;
                // NumericUpDown throws if Value falls outside Minimum..Maximum, so the stored
                // interval is clamped to 15..10080 first. For example, 5 becomes 15, 20000 becomes
                // 10080, and 60 stays 60.
                numScheduleInterval.Value = Math.Max(numScheduleInterval.Minimum, Math.Min(numScheduleInterval.Maximum, _task.ScheduleIntervalMinutes));
            }

            // Modyfikacja tytułu i przycisku dla DEMO
            this.Text = "Nowe zadanie scrapera - WERSJA DEMO";
            // Runs whether or not a task was given, so the designer title and the short
            // "Rozpocznij" button text are always replaced.
            btnStart.Text = "Rozpocznij scrapowanie (DEMO - tylko 2 produkty)";

            // DEMO - zablokuj FTP i harmonogram
            chkEnableFtp.Enabled = false;
            // Repeats the constructor lock after the copy, so both boxes end unchecked whatever
            // the task held. Clearing a checked box raises the handlers, which disable the
            // dependent inputs.
            chkEnableFtp.Checked = false;
            chkEnableSchedule.Enabled = false;
            chkEnableSchedule.Checked = false;
        }

        /// <summary>
        /// A save dialog lets the user name a CSV file that does not exist yet. Cancelling leaves
        /// the text box unchanged, and the using block disposes the dialog either way.
        /// </summary>
        private void BtnBrowseCsv_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Pliki CSV (*.csv)|*.csv",
                Title = "Wybierz lokalizację pliku CSV"
            })
            {
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    txtCsvPath.Text = saveFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Cancelling leaves the current folder text in place; only an OK result overwrites it.
        /// </summary>
        private void BtnBrowseImagesFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog
            {
                Description = "Wybierz folder na zdjęcia"
            })
            {
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    txtImagesFolder.Text = folderDialog.SelectedPath;
                }
            }
        }

        // Metody DEMO
        private void ChkEnableFtp_CheckedChanged(object sender, EventArgs e)
        {
            // W wersji DEMO zawsze wymuś odznaczenie
            if (chkEnableFtp.Checked)
            {
                // Setting Checked to false raises CheckedChanged again from inside this handler.
                // On that nested call Checked is already false, so the message is skipped and only
                // the disabling runs, which ends the recursion after one level.
                chkEnableFtp.Checked = false;
                MessageBox.Show("FTP nie jest dostępne w wersji DEMO. Kup pełną wersję na www.talverel.example",
                    "Wersja DEMO", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // Wyłącz wszystkie pola FTP
            txtFtpHost.Enabled = false;
            txtFtpPort.Enabled = false;
            txtFtpUsername.Enabled = false;
            txtFtpPassword.Enabled = false;
            txtFtpFolder.Enabled = false;
            txtFtpDomain.Enabled = false;
        }

        /// <summary>
        /// Same pattern as the FTP handler: the forced uncheck re-enters once with Checked false,
        /// so the message shows only once per click.
        /// </summary>
        private void ChkEnableSchedule_CheckedChanged(object sender, EventArgs e)
        {
            // W wersji DEMO zawsze wymuś odznaczenie
            if (chkEnableSchedule.Checked)
            {
                chkEnableSchedule.Checked = false;
                MessageBox.Show("Automatyczna aktualizacja nie jest dostępna w wersji DEMO. Kup pełną wersję na www.talverel.example",
                    "Wersja DEMO", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // Wyłącz harmonogram
            numScheduleInterval.Enabled = false;
        }

        /// <summary>
        /// Validation happens on the raw text, and trimming happens only when the values are copied
        /// into the task. A whitespace-only name is rejected before it could become an empty
        /// string.
        /// </summary>
        private void BtnStart_Click(object sender, EventArgs e)
        {
            if (!ValidateInputs())
                return;

            // Tworzenie nowego obiektu ScraperTask
            var resultTask = new ScraperTask
            {
                Name = txtTaskName.Text.Trim(),
                StoreUrl = txtStoreUrl.Text.Trim(),
                CsvFilePath = txtCsvPath.Text.Trim(),
                ImagesFolderPath = txtImagesFolder.Text.Trim(),
                IsUpdateTask = _isUpdateMode, // Zawsze false w DEMO

                // Opcje pobierania
                Options = new ScraperOptions
                {
                    IncludeTitle = chkIncludeTitle.Checked,
                    IncludeProducer = chkIncludeProducer.Checked,
                    IncludeMainImage = chkIncludeMainImage.Checked,
                    IncludeGalleryImages = chkIncludeGalleryImages.Checked,
                    IncludePriceBrutto = chkIncludePriceBrutto.Checked,
                    IncludePriceBruttoWithDelivery = chkIncludePriceWithDelivery.Checked,
                    IncludeProductUrl = chkIncludeProductUrl.Checked,
                    IncludeStockQuantity = chkIncludeStockQuantity.Checked,
                    IncludeParameters = chkIncludeParameters.Checked,
                    IncludeDescriptionHtml = chkIncludeDescriptionHtml.Checked,
                    IncludeCategory = chkIncludeCategory.Checked,
                    UsePriceWithDelivery = chkUsePriceWithDelivery.Checked
                },

                // DEMO ograniczenia - FTP i harmonogram ZAWSZE WYŁĄCZONE
                FtpSettings = null, // Bez FTP w DEMO
                IsScheduled = false, // Bez harmonogramu w DEMO
                ScheduleIntervalMinutes = 0 // Brak harmonogramu
            };

            // Zachowaj ID jeśli to aktualizacja istniejącego zadania
            if (_task != null)
            {
                // Only the Id is carried over from the given task; every other field is rebuilt
                // from the controls or fixed demo values.
                resultTask.Id = _task.Id;
            }

            // ResultTask is assigned before DialogResult, so it is already set when ShowDialog
            // returns OK to the caller.
            ResultTask = resultTask;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so the user sees one warning
        /// at a time and the form stays open.
        /// </summary>
        private bool ValidateInputs()
        {
            if (string.IsNullOrWhiteSpace(txtTaskName.Text))
            {
                MessageBox.Show("Proszę podać nazwę zadania.", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtStoreUrl.Text) || !txtStoreUrl.Text.Contains("allegro.pl"))
            {
                MessageBox.Show("Proszę podać poprawny link do sklepu Allegro.", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtCsvPath.Text))
            {
                MessageBox.Show("Proszę wybrać lokalizację pliku CSV.", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtImagesFolder.Text))
            {
                MessageBox.Show("Proszę wybrać folder na zdjęcia.", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Leaves ResultTask null; setting DialogResult on a modal form is what makes ShowDialog
        /// return Cancel.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Disposes the components container when one exists; base.Dispose then disposes the form
        /// and its child controls, the demo labels included.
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
        /// Builds the base layout before any demo changes. BeginInit and SuspendLayout defer layout
        /// while properties are set, and numScheduleInterval gets Maximum and Minimum before Value
        /// so 60 is accepted. Most data check boxes start checked; the two delivery-price ones
        /// start unchecked. panelButtons is docked to the bottom, and the form is a fixed dialog
        /// centred on its parent.
        /// </summary>
        private void InitializeComponent()
        {
            txtTaskName = new TextBox();
            txtStoreUrl = new TextBox();
            txtCsvPath = new TextBox();
            txtImagesFolder = new TextBox();
            chkIncludeTitle = new CheckBox();
            chkIncludeProducer = new CheckBox();
            chkIncludeMainImage = new CheckBox();
            chkIncludeGalleryImages = new CheckBox();
            chkIncludePriceBrutto = new CheckBox();
            chkIncludePriceWithDelivery = new CheckBox();
            chkIncludeProductUrl = new CheckBox();
            chkIncludeStockQuantity = new CheckBox();
            chkIncludeParameters = new CheckBox();
            chkIncludeDescriptionHtml = new CheckBox();
            chkIncludeCategory = new CheckBox();
            chkUsePriceWithDelivery = new CheckBox();
            chkEnableFtp = new CheckBox();
            txtFtpHost = new TextBox();
            txtFtpPort = new TextBox();
            txtFtpUsername = new TextBox();
            txtFtpPassword = new TextBox();
            txtFtpFolder = new TextBox();
            txtFtpDomain = new TextBox();
            chkEnableSchedule = new CheckBox();
            numScheduleInterval = new NumericUpDown();
            btnStart = new Button();
            btnCancel = new Button();
            lblTaskName = new Label();
            lblStoreUrl = new Label();
            lblCsvPath = new Label();
            lblImagesFolder = new Label();
            lblOptions = new Label();
            btnBrowseCsv = new Button();
            btnBrowseImagesFolder = new Button();
            grpOptions = new GroupBox();
            grpFtp = new GroupBox();
            grpSchedule = new GroupBox();
            panelButtons = new Panel();
            ((System.ComponentModel.ISupportInitialize)numScheduleInterval).BeginInit();
            grpOptions.SuspendLayout();
            grpFtp.SuspendLayout();
            grpSchedule.SuspendLayout();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblTaskName
            // 
            lblTaskName.AutoSize = true;
            lblTaskName.Location = new Point(12, 15);
            lblTaskName.Name = "lblTaskName";
            lblTaskName.Size = new Size(85, 15);
            lblTaskName.TabIndex = 0;
            lblTaskName.Text = "Nazwa zadania:";
            // 
            // txtTaskName
            // 
            txtTaskName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtTaskName.Location = new Point(120, 12);
            txtTaskName.Name = "txtTaskName";
            txtTaskName.Size = new Size(660, 23);
            txtTaskName.TabIndex = 1;
            // 
            // lblStoreUrl
            // 
            lblStoreUrl.AutoSize = true;
            lblStoreUrl.Location = new Point(12, 45);
            lblStoreUrl.Name = "lblStoreUrl";
            lblStoreUrl.Size = new Size(102, 15);
            lblStoreUrl.TabIndex = 2;
            lblStoreUrl.Text = "Link do sklepu:";
            // 
            // txtStoreUrl
            // 
            txtStoreUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtStoreUrl.Location = new Point(120, 42);
            txtStoreUrl.Name = "txtStoreUrl";
            txtStoreUrl.Size = new Size(660, 23);
            txtStoreUrl.TabIndex = 3;
            // 
            // lblCsvPath
            // 
            lblCsvPath.AutoSize = true;
            lblCsvPath.Location = new Point(12, 75);
            lblCsvPath.Name = "lblCsvPath";
            lblCsvPath.Size = new Size(95, 15);
            lblCsvPath.TabIndex = 4;
            lblCsvPath.Text = "Plik CSV:";
            // 
            // txtCsvPath
            // 
            txtCsvPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtCsvPath.Location = new Point(120, 72);
            txtCsvPath.Name = "txtCsvPath";
            txtCsvPath.Size = new Size(560, 23);
            txtCsvPath.TabIndex = 5;
            // 
            // btnBrowseCsv
            // 
            btnBrowseCsv.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnBrowseCsv.Location = new Point(686, 71);
            btnBrowseCsv.Name = "btnBrowseCsv";
            btnBrowseCsv.Size = new Size(94, 25);
            btnBrowseCsv.TabIndex = 6;
            btnBrowseCsv.Text = "Przeglądaj...";
            btnBrowseCsv.UseVisualStyleBackColor = true;
            btnBrowseCsv.Click += BtnBrowseCsv_Click;
            // 
            // lblImagesFolder
            // 
            lblImagesFolder.AutoSize = true;
            lblImagesFolder.Location = new Point(12, 105);
            lblImagesFolder.Name = "lblImagesFolder";
            lblImagesFolder.Size = new Size(100, 15);
            lblImagesFolder.TabIndex = 7;
            lblImagesFolder.Text = "Folder zdjęć:";
            // 
            // txtImagesFolder
            // 
            txtImagesFolder.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtImagesFolder.Location = new Point(120, 102);
            txtImagesFolder.Name = "txtImagesFolder";
            txtImagesFolder.Size = new Size(560, 23);
            txtImagesFolder.TabIndex = 8;
            // 
            // btnBrowseImagesFolder
            // 
            btnBrowseImagesFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnBrowseImagesFolder.Location = new Point(686, 101);
            btnBrowseImagesFolder.Name = "btnBrowseImagesFolder";
            btnBrowseImagesFolder.Size = new Size(94, 25);
            btnBrowseImagesFolder.TabIndex = 9;
            btnBrowseImagesFolder.Text = "Przeglądaj...";
            btnBrowseImagesFolder.UseVisualStyleBackColor = true;
            btnBrowseImagesFolder.Click += BtnBrowseImagesFolder_Click;
            // 
            // grpOptions
            // 
            grpOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grpOptions.Controls.Add(chkUsePriceWithDelivery);
            grpOptions.Controls.Add(chkIncludeDescriptionHtml);
            grpOptions.Controls.Add(chkIncludeCategory);
            grpOptions.Controls.Add(chkIncludeParameters);
            grpOptions.Controls.Add(chkIncludeStockQuantity);
            grpOptions.Controls.Add(chkIncludeProductUrl);
            grpOptions.Controls.Add(chkIncludePriceWithDelivery);
            grpOptions.Controls.Add(chkIncludePriceBrutto);
            grpOptions.Controls.Add(chkIncludeGalleryImages);
            grpOptions.Controls.Add(chkIncludeMainImage);
            grpOptions.Controls.Add(chkIncludeProducer);
            grpOptions.Controls.Add(chkIncludeTitle);
            grpOptions.Location = new Point(12, 135);
            grpOptions.Name = "grpOptions";
            grpOptions.Size = new Size(768, 200);
            grpOptions.TabIndex = 10;
            grpOptions.TabStop = false;
            grpOptions.Text = "Opcje scrapera - wybierz dane do pobrania";
            // 
            // chkIncludeTitle
            // 
            chkIncludeTitle.AutoSize = true;
            chkIncludeTitle.Checked = true;
            chkIncludeTitle.CheckState = CheckState.Checked;
            chkIncludeTitle.Location = new Point(15, 25);
            chkIncludeTitle.Name = "chkIncludeTitle";
            chkIncludeTitle.Size = new Size(110, 19);
            chkIncludeTitle.TabIndex = 0;
            chkIncludeTitle.Text = "Nazwa produktu";
            chkIncludeTitle.UseVisualStyleBackColor = true;
            // 
            // chkIncludeProducer
            // 
            chkIncludeProducer.AutoSize = true;
            chkIncludeProducer.Checked = true;
            chkIncludeProducer.CheckState = CheckState.Checked;
            chkIncludeProducer.Location = new Point(15, 50);
            chkIncludeProducer.Name = "chkIncludeProducer";
            chkIncludeProducer.Size = new Size(72, 19);
            chkIncludeProducer.TabIndex = 1;
            chkIncludeProducer.Text = "Producent";
            chkIncludeProducer.UseVisualStyleBackColor = true;
            // 
            // chkIncludeMainImage
            // 
            chkIncludeMainImage.AutoSize = true;
            chkIncludeMainImage.Checked = true;
            chkIncludeMainImage.CheckState = CheckState.Checked;
            chkIncludeMainImage.Location = new Point(15, 75);
            chkIncludeMainImage.Name = "chkIncludeMainImage";
            chkIncludeMainImage.Size = new Size(110, 19);
            chkIncludeMainImage.TabIndex = 2;
            chkIncludeMainImage.Text = "Zdjęcie główne";
            chkIncludeMainImage.UseVisualStyleBackColor = true;
            // 
            // chkIncludeGalleryImages
            // 
            chkIncludeGalleryImages.AutoSize = true;
            chkIncludeGalleryImages.Checked = true;
            chkIncludeGalleryImages.CheckState = CheckState.Checked;
            chkIncludeGalleryImages.Location = new Point(15, 100);
            chkIncludeGalleryImages.Name = "chkIncludeGalleryImages";
            chkIncludeGalleryImages.Size = new Size(150, 19);
            chkIncludeGalleryImages.TabIndex = 3;
            chkIncludeGalleryImages.Text = "Zdjęcia z galerii (1-9)";
            chkIncludeGalleryImages.UseVisualStyleBackColor = true;
            // 
            // chkIncludePriceBrutto
            // 
            chkIncludePriceBrutto.AutoSize = true;
            chkIncludePriceBrutto.Checked = true;
            chkIncludePriceBrutto.CheckState = CheckState.Checked;
            chkIncludePriceBrutto.Location = new Point(200, 25);
            chkIncludePriceBrutto.Name = "chkIncludePriceBrutto";
            chkIncludePriceBrutto.Size = new Size(95, 19);
            chkIncludePriceBrutto.TabIndex = 4;
            chkIncludePriceBrutto.Text = "Cena brutto";
            chkIncludePriceBrutto.UseVisualStyleBackColor = true;
            // 
            // chkIncludePriceWithDelivery
            // 
            chkIncludePriceWithDelivery.AutoSize = true;
            chkIncludePriceWithDelivery.Location = new Point(200, 50);
            chkIncludePriceWithDelivery.Name = "chkIncludePriceWithDelivery";
            chkIncludePriceWithDelivery.Size = new Size(165, 19);
            chkIncludePriceWithDelivery.TabIndex = 5;
            chkIncludePriceWithDelivery.Text = "Cena brutto z dostawą";
            chkIncludePriceWithDelivery.UseVisualStyleBackColor = true;
            // 
            // chkUsePriceWithDelivery
            // 
            chkUsePriceWithDelivery.AutoSize = true;
            chkUsePriceWithDelivery.Location = new Point(200, 125);
            chkUsePriceWithDelivery.Name = "chkUsePriceWithDelivery";
            chkUsePriceWithDelivery.Size = new Size(250, 19);
            chkUsePriceWithDelivery.TabIndex = 6;
            chkUsePriceWithDelivery.Text = "Użyj ceny z dostawą (zamiast podstawowej)";
            chkUsePriceWithDelivery.UseVisualStyleBackColor = true;
            // 
            // chkIncludeProductUrl
            // 
            chkIncludeProductUrl.AutoSize = true;
            chkIncludeProductUrl.Checked = true;
            chkIncludeProductUrl.CheckState = CheckState.Checked;
            chkIncludeProductUrl.Location = new Point(200, 100);
            chkIncludeProductUrl.Name = "chkIncludeProductUrl";
            chkIncludeProductUrl.Size = new Size(120, 19);
            chkIncludeProductUrl.TabIndex = 7;
            chkIncludeProductUrl.Text = "Link do produktu";
            chkIncludeProductUrl.UseVisualStyleBackColor = true;
            // 
            // chkIncludeStockQuantity
            // 
            chkIncludeStockQuantity.AutoSize = true;
            chkIncludeStockQuantity.Checked = true;
            chkIncludeStockQuantity.CheckState = CheckState.Checked;
            chkIncludeStockQuantity.Location = new Point(400, 25);
            chkIncludeStockQuantity.Name = "chkIncludeStockQuantity";
            chkIncludeStockQuantity.Size = new Size(135, 19);
            chkIncludeStockQuantity.TabIndex = 8;
            chkIncludeStockQuantity.Text = "Stan magazynowy";
            chkIncludeStockQuantity.UseVisualStyleBackColor = true;
            // 
            // chkIncludeParameters
            // 
            chkIncludeParameters.AutoSize = true;
            chkIncludeParameters.Checked = true;
            chkIncludeParameters.CheckState = CheckState.Checked;
            chkIncludeParameters.Location = new Point(400, 50);
            chkIncludeParameters.Name = "chkIncludeParameters";
            chkIncludeParameters.Size = new Size(80, 19);
            chkIncludeParameters.TabIndex = 9;
            chkIncludeParameters.Text = "Parametry";
            chkIncludeParameters.UseVisualStyleBackColor = true;
            // 
            // chkIncludeDescriptionHtml
            // 
            chkIncludeDescriptionHtml.AutoSize = true;
            chkIncludeDescriptionHtml.Checked = true;
            chkIncludeDescriptionHtml.CheckState = CheckState.Checked;
            chkIncludeDescriptionHtml.Location = new Point(400, 75);
            chkIncludeDescriptionHtml.Name = "chkIncludeDescriptionHtml";
            chkIncludeDescriptionHtml.Size = new Size(95, 19);
            chkIncludeDescriptionHtml.TabIndex = 10;
            chkIncludeDescriptionHtml.Text = "Opis HTML";
            chkIncludeDescriptionHtml.UseVisualStyleBackColor = true;
            // 
            // chkIncludeCategory
            // 
            chkIncludeCategory.AutoSize = true;
            chkIncludeCategory.Checked = true;
            chkIncludeCategory.CheckState = CheckState.Checked;
            chkIncludeCategory.Location = new Point(400, 100);
            chkIncludeCategory.Name = "chkIncludeCategory";
            chkIncludeCategory.Size = new Size(75, 19);
            chkIncludeCategory.TabIndex = 11;
            chkIncludeCategory.Text = "Kategoria";
            chkIncludeCategory.UseVisualStyleBackColor = true;
            // 
            // grpFtp
            // 
            grpFtp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grpFtp.Controls.Add(txtFtpDomain);
            grpFtp.Controls.Add(txtFtpFolder);
            grpFtp.Controls.Add(txtFtpPassword);
            grpFtp.Controls.Add(txtFtpUsername);
            grpFtp.Controls.Add(txtFtpPort);
            grpFtp.Controls.Add(txtFtpHost);
            grpFtp.Controls.Add(chkEnableFtp);
            grpFtp.Location = new Point(12, 345);
            grpFtp.Name = "grpFtp";
            grpFtp.Size = new Size(768, 180);
            grpFtp.TabIndex = 11;
            grpFtp.TabStop = false;
            grpFtp.Text = "Ustawienia FTP (opcjonalnie)";
            // 
            // chkEnableFtp
            // 
            chkEnableFtp.AutoSize = true;
            chkEnableFtp.Location = new Point(15, 25);
            chkEnableFtp.Name = "chkEnableFtp";
            chkEnableFtp.Size = new Size(95, 19);
            chkEnableFtp.TabIndex = 0;
            chkEnableFtp.Text = "Włącz FTP";
            chkEnableFtp.UseVisualStyleBackColor = true;
            chkEnableFtp.CheckedChanged += ChkEnableFtp_CheckedChanged;
            // 
            // txtFtpHost
            // 
            txtFtpHost.Enabled = false;
            txtFtpHost.Location = new Point(120, 50);
            txtFtpHost.Name = "txtFtpHost";
            txtFtpHost.Size = new Size(200, 23);
            txtFtpHost.TabIndex = 1;
            // 
            // txtFtpPort
            // 
            txtFtpPort.Enabled = false;
            txtFtpPort.Location = new Point(330, 50);
            txtFtpPort.Name = "txtFtpPort";
            txtFtpPort.Size = new Size(100, 23);
            txtFtpPort.TabIndex = 2;
            txtFtpPort.Text = "21";
            // 
            // txtFtpUsername
            // 
            txtFtpUsername.Enabled = false;
            txtFtpUsername.Location = new Point(120, 80);
            txtFtpUsername.Name = "txtFtpUsername";
            txtFtpUsername.Size = new Size(200, 23);
            txtFtpUsername.TabIndex = 3;
            // 
            // txtFtpPassword
            // 
            txtFtpPassword.Enabled = false;
            txtFtpPassword.Location = new Point(330, 80);
            txtFtpPassword.Name = "txtFtpPassword";
            txtFtpPassword.PasswordChar = '*';
            txtFtpPassword.Size = new Size(200, 23);
            txtFtpPassword.TabIndex = 4;
            // 
            // txtFtpFolder
            // 
            txtFtpFolder.Enabled = false;
            txtFtpFolder.Location = new Point(120, 110);
            txtFtpFolder.Name = "txtFtpFolder";
            txtFtpFolder.Size = new Size(200, 23);
            txtFtpFolder.TabIndex = 5;
            // 
            // txtFtpDomain
            // 
            txtFtpDomain.Enabled = false;
            txtFtpDomain.Location = new Point(120, 140);
            txtFtpDomain.Name = "txtFtpDomain";
            txtFtpDomain.Size = new Size(410, 23);
            txtFtpDomain.TabIndex = 6;
            // 
            // grpSchedule
            // 
            grpSchedule.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grpSchedule.Controls.Add(numScheduleInterval);
            grpSchedule.Controls.Add(chkEnableSchedule);
            grpSchedule.Location = new Point(12, 535);
            grpSchedule.Name = "grpSchedule";
            grpSchedule.Size = new Size(768, 80);
            grpSchedule.TabIndex = 12;
            grpSchedule.TabStop = false;
            grpSchedule.Text = "Harmonogram automatycznej aktualizacji";
            // 
            // chkEnableSchedule
            // 
            chkEnableSchedule.AutoSize = true;
            chkEnableSchedule.Location = new Point(15, 25);
            chkEnableSchedule.Name = "chkEnableSchedule";
            chkEnableSchedule.Size = new Size(200, 19);
            chkEnableSchedule.TabIndex = 0;
            chkEnableSchedule.Text = "Włącz automatyczną aktualizację";
            chkEnableSchedule.UseVisualStyleBackColor = true;
            chkEnableSchedule.CheckedChanged += ChkEnableSchedule_CheckedChanged;
            // 
            // numScheduleInterval
            // 
            numScheduleInterval.Location = new Point(250, 23);
            numScheduleInterval.Maximum = new decimal(new int[] { 10080, 0, 0, 0 });
            numScheduleInterval.Minimum = new decimal(new int[] { 15, 0, 0, 0 });
            numScheduleInterval.Name = "numScheduleInterval";
            numScheduleInterval.Size = new Size(120, 23);
            numScheduleInterval.TabIndex = 1;
            numScheduleInterval.Value = new decimal(new int[] { 60, 0, 0, 0 });
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Controls.Add(btnStart);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Location = new Point(0, 605);
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(792, 50);
            panelButtons.TabIndex = 13;
            // 
            // btnStart
            // 
            btnStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnStart.Location = new Point(600, 10);
            btnStart.Name = "btnStart";
            btnStart.Size = new Size(90, 35);
            btnStart.TabIndex = 0;
            btnStart.Text = "Rozpocznij";
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += BtnStart_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Location = new Point(696, 10);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 35);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Anuluj";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // ScraperConfigForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(792, 695);
            Controls.Add(panelButtons);
            Controls.Add(grpSchedule);
            Controls.Add(grpFtp);
            Controls.Add(grpOptions);
            Controls.Add(btnBrowseImagesFolder);
            Controls.Add(txtImagesFolder);
            Controls.Add(lblImagesFolder);
            Controls.Add(btnBrowseCsv);
            Controls.Add(txtCsvPath);
            Controls.Add(lblCsvPath);
            Controls.Add(txtStoreUrl);
            Controls.Add(lblStoreUrl);
            Controls.Add(txtTaskName);
            Controls.Add(lblTaskName);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ScraperConfigForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Konfiguracja scrapera";

            ((System.ComponentModel.ISupportInitialize)numScheduleInterval).EndInit();
            grpOptions.ResumeLayout(false);
            grpOptions.PerformLayout();
            grpFtp.ResumeLayout(false);
            grpFtp.PerformLayout();
            grpSchedule.ResumeLayout(false);
            grpSchedule.PerformLayout();
            panelButtons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
