namespace EncryptionTools
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.decryptButton = new System.Windows.Forms.Button();
            this.manualEncryptedMessageTextBox = new System.Windows.Forms.TextBox();
            this.encryptedMessageLabel = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.manualTab = new System.Windows.Forms.TabPage();
            this.manualEncryptionKeyTextBox = new System.Windows.Forms.TextBox();
            this.manualEncryptionKeyLabel = new System.Windows.Forms.Label();
            this.decryptedMessageLabel = new System.Windows.Forms.Label();
            this.manualDecryptedMessageTextBox = new System.Windows.Forms.TextBox();
            this.connectedTab = new System.Windows.Forms.TabPage();
            this.connectedEncryptionKeyTextBox = new System.Windows.Forms.TextBox();
            this.connectedEncryptionKeyLabel = new System.Windows.Forms.Label();
            this.connectedDecryptedMessageLabel = new System.Windows.Forms.Label();
            this.connectedDecryptedMessageTextBox = new System.Windows.Forms.TextBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.previousMessageButton = new System.Windows.Forms.Button();
            this.nextMessageButton = new System.Windows.Forms.Button();
            this.connectionStringTextBox = new System.Windows.Forms.TextBox();
            this.connectionStringLabel = new System.Windows.Forms.Label();
            this.generateKeyTab = new System.Windows.Forms.TabPage();
            this.randomKeyTextBox = new System.Windows.Forms.TextBox();
            this.randomKeyLabel = new System.Windows.Forms.Label();
            this.generateRandomKeyButton = new System.Windows.Forms.Button();
            this.encryptContentKeyTab = new System.Windows.Forms.TabPage();
            this.encodeKeyButton = new System.Windows.Forms.Button();
            this.separatorLabel = new System.Windows.Forms.Label();
            this.generateCpixWithKeySeedButton = new System.Windows.Forms.Button();
            this.testCertificateLabel = new System.Windows.Forms.Label();
            this.testCertificateButton = new System.Windows.Forms.Button();
            this.contentKeyResult = new System.Windows.Forms.TextBox();
            this.contentKeyResultLabel = new System.Windows.Forms.Label();
            this.generateWithKeySeedButton = new System.Windows.Forms.Button();
            this.keySeedTextBox = new System.Windows.Forms.TextBox();
            this.keySeedLabel = new System.Windows.Forms.Label();
            this.keyIdTextBox = new System.Windows.Forms.TextBox();
            this.keyIdLabel = new System.Windows.Forms.Label();
            this.keyserverTab = new System.Windows.Forms.TabPage();
            this.certThumbprintLabel = new System.Windows.Forms.Label();
            this.certThumbprintCaptionLabel = new System.Windows.Forms.Label();
            this.generateCpixKeyServerButton = new System.Windows.Forms.Button();
            this.keyServerCpixTextBox = new System.Windows.Forms.TextBox();
            this.keyServerCpixLabel = new System.Windows.Forms.Label();
            this.keySeedIdTextBox = new System.Windows.Forms.TextBox();
            this.keySeedIdLabel = new System.Windows.Forms.Label();
            this.mgmtKeyTextBox = new System.Windows.Forms.TextBox();
            this.mgmtKeyLabel = new System.Windows.Forms.Label();
            this.tenantIdTextBox = new System.Windows.Forms.TextBox();
            this.tenantIdLabel = new System.Windows.Forms.Label();
            this.baseApiUrlTextBox = new System.Windows.Forms.TextBox();
            this.baseApiUrlLabel = new System.Windows.Forms.Label();
            this.encryptCredentialsTab = new System.Windows.Forms.TabPage();
            this.protectedCredentialsResultTextBox = new System.Windows.Forms.TextBox();
            this.protectedCredentialsResultLabel = new System.Windows.Forms.Label();
            this.protectCredentialsButton = new System.Windows.Forms.Button();
            this.credentialsTextBox = new System.Windows.Forms.TextBox();
            this.credentialsLabel = new System.Windows.Forms.Label();
            this.encryptFileTab = new System.Windows.Forms.TabPage();
            this.decryptFileButton = new System.Windows.Forms.Button();
            this.encryptFileIvTextBox = new System.Windows.Forms.TextBox();
            this.encryptFileIvLabel = new System.Windows.Forms.Label();
            this.encryptFileButton = new System.Windows.Forms.Button();
            this.encryptFileKeyTextBox = new System.Windows.Forms.TextBox();
            this.encryptFileKeyLabel = new System.Windows.Forms.Label();
            this.tabControl.SuspendLayout();
            this.manualTab.SuspendLayout();
            this.connectedTab.SuspendLayout();
            this.generateKeyTab.SuspendLayout();
            this.encryptContentKeyTab.SuspendLayout();
            this.keyserverTab.SuspendLayout();
            this.encryptCredentialsTab.SuspendLayout();
            this.encryptFileTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // decryptButton
            // 
            this.decryptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.decryptButton.Location = new System.Drawing.Point(672, 400);
            this.decryptButton.Name = "decryptButton";
            this.decryptButton.Size = new System.Drawing.Size(75, 23);
            this.decryptButton.TabIndex = 4;
            this.decryptButton.Text = "decrypt";
            this.decryptButton.UseVisualStyleBackColor = true;
            this.decryptButton.Click += new System.EventHandler(this.DecryptButtonClick);
            // 
            // manualEncryptedMessageTextBox
            // 
            this.manualEncryptedMessageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.manualEncryptedMessageTextBox.Location = new System.Drawing.Point(6, 19);
            this.manualEncryptedMessageTextBox.Multiline = true;
            this.manualEncryptedMessageTextBox.Name = "manualEncryptedMessageTextBox";
            this.manualEncryptedMessageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.manualEncryptedMessageTextBox.Size = new System.Drawing.Size(741, 120);
            this.manualEncryptedMessageTextBox.TabIndex = 1;
            this.manualEncryptedMessageTextBox.Text = resources.GetString("manualEncryptedMessageTextBox.Text");
            this.manualEncryptedMessageTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUpEvent);
            // 
            // encryptedMessageLabel
            // 
            this.encryptedMessageLabel.AutoSize = true;
            this.encryptedMessageLabel.Location = new System.Drawing.Point(3, 3);
            this.encryptedMessageLabel.Name = "encryptedMessageLabel";
            this.encryptedMessageLabel.Size = new System.Drawing.Size(101, 13);
            this.encryptedMessageLabel.TabIndex = 3;
            this.encryptedMessageLabel.Text = "Encrypted Message";
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.manualTab);
            this.tabControl.Controls.Add(this.connectedTab);
            this.tabControl.Controls.Add(this.generateKeyTab);
            this.tabControl.Controls.Add(this.encryptContentKeyTab);
            this.tabControl.Controls.Add(this.keyserverTab);
            this.tabControl.Controls.Add(this.encryptCredentialsTab);
            this.tabControl.Controls.Add(this.encryptFileTab);
            this.tabControl.Location = new System.Drawing.Point(12, 13);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(761, 452);
            this.tabControl.TabIndex = 5;
            // 
            // manualTab
            // 
            this.manualTab.Controls.Add(this.manualEncryptionKeyTextBox);
            this.manualTab.Controls.Add(this.manualEncryptionKeyLabel);
            this.manualTab.Controls.Add(this.decryptedMessageLabel);
            this.manualTab.Controls.Add(this.manualDecryptedMessageTextBox);
            this.manualTab.Controls.Add(this.manualEncryptedMessageTextBox);
            this.manualTab.Controls.Add(this.encryptedMessageLabel);
            this.manualTab.Controls.Add(this.decryptButton);
            this.manualTab.Location = new System.Drawing.Point(4, 22);
            this.manualTab.Name = "manualTab";
            this.manualTab.Padding = new System.Windows.Forms.Padding(3);
            this.manualTab.Size = new System.Drawing.Size(753, 426);
            this.manualTab.TabIndex = 0;
            this.manualTab.Text = "Decrypt Message";
            this.manualTab.UseVisualStyleBackColor = true;
            // 
            // manualEncryptionKeyTextBox
            // 
            this.manualEncryptionKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.manualEncryptionKeyTextBox.Location = new System.Drawing.Point(6, 377);
            this.manualEncryptionKeyTextBox.Name = "manualEncryptionKeyTextBox";
            this.manualEncryptionKeyTextBox.Size = new System.Drawing.Size(741, 20);
            this.manualEncryptionKeyTextBox.TabIndex = 10;
            // 
            // manualEncryptionKeyLabel
            // 
            this.manualEncryptionKeyLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.manualEncryptionKeyLabel.AutoSize = true;
            this.manualEncryptionKeyLabel.Location = new System.Drawing.Point(8, 361);
            this.manualEncryptionKeyLabel.Name = "manualEncryptionKeyLabel";
            this.manualEncryptionKeyLabel.Size = new System.Drawing.Size(119, 13);
            this.manualEncryptionKeyLabel.TabIndex = 8;
            this.manualEncryptionKeyLabel.Text = "Rijndael Encryption Key";
            // 
            // decryptedMessageLabel
            // 
            this.decryptedMessageLabel.AutoSize = true;
            this.decryptedMessageLabel.Location = new System.Drawing.Point(8, 147);
            this.decryptedMessageLabel.Name = "decryptedMessageLabel";
            this.decryptedMessageLabel.Size = new System.Drawing.Size(102, 13);
            this.decryptedMessageLabel.TabIndex = 9;
            this.decryptedMessageLabel.Text = "Decrypted Message";
            // 
            // manualDecryptedMessageTextBox
            // 
            this.manualDecryptedMessageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.manualDecryptedMessageTextBox.Location = new System.Drawing.Point(6, 167);
            this.manualDecryptedMessageTextBox.Multiline = true;
            this.manualDecryptedMessageTextBox.Name = "manualDecryptedMessageTextBox";
            this.manualDecryptedMessageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.manualDecryptedMessageTextBox.Size = new System.Drawing.Size(741, 187);
            this.manualDecryptedMessageTextBox.TabIndex = 7;
            // 
            // connectedTab
            // 
            this.connectedTab.Controls.Add(this.connectedEncryptionKeyTextBox);
            this.connectedTab.Controls.Add(this.connectedEncryptionKeyLabel);
            this.connectedTab.Controls.Add(this.connectedDecryptedMessageLabel);
            this.connectedTab.Controls.Add(this.connectedDecryptedMessageTextBox);
            this.connectedTab.Controls.Add(this.connectButton);
            this.connectedTab.Controls.Add(this.previousMessageButton);
            this.connectedTab.Controls.Add(this.nextMessageButton);
            this.connectedTab.Controls.Add(this.connectionStringTextBox);
            this.connectedTab.Controls.Add(this.connectionStringLabel);
            this.connectedTab.Location = new System.Drawing.Point(4, 22);
            this.connectedTab.Name = "connectedTab";
            this.connectedTab.Padding = new System.Windows.Forms.Padding(3);
            this.connectedTab.Size = new System.Drawing.Size(753, 426);
            this.connectedTab.TabIndex = 1;
            this.connectedTab.Text = "Connect to Audit Queue";
            this.connectedTab.UseVisualStyleBackColor = true;
            // 
            // connectedEncryptionKeyTextBox
            // 
            this.connectedEncryptionKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.connectedEncryptionKeyTextBox.Location = new System.Drawing.Point(132, 52);
            this.connectedEncryptionKeyTextBox.Name = "connectedEncryptionKeyTextBox";
            this.connectedEncryptionKeyTextBox.Size = new System.Drawing.Size(451, 20);
            this.connectedEncryptionKeyTextBox.TabIndex = 14;
            // 
            // connectedEncryptionKeyLabel
            // 
            this.connectedEncryptionKeyLabel.AutoSize = true;
            this.connectedEncryptionKeyLabel.Location = new System.Drawing.Point(7, 55);
            this.connectedEncryptionKeyLabel.Name = "connectedEncryptionKeyLabel";
            this.connectedEncryptionKeyLabel.Size = new System.Drawing.Size(119, 13);
            this.connectedEncryptionKeyLabel.TabIndex = 12;
            this.connectedEncryptionKeyLabel.Text = "Rijndael Encryption Key";
            // 
            // connectedDecryptedMessageLabel
            // 
            this.connectedDecryptedMessageLabel.AutoSize = true;
            this.connectedDecryptedMessageLabel.Location = new System.Drawing.Point(7, 77);
            this.connectedDecryptedMessageLabel.Name = "connectedDecryptedMessageLabel";
            this.connectedDecryptedMessageLabel.Size = new System.Drawing.Size(102, 13);
            this.connectedDecryptedMessageLabel.TabIndex = 13;
            this.connectedDecryptedMessageLabel.Text = "Decrypted Message";
            // 
            // connectedDecryptedMessageTextBox
            // 
            this.connectedDecryptedMessageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.connectedDecryptedMessageTextBox.Location = new System.Drawing.Point(10, 93);
            this.connectedDecryptedMessageTextBox.Multiline = true;
            this.connectedDecryptedMessageTextBox.Name = "connectedDecryptedMessageTextBox";
            this.connectedDecryptedMessageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.connectedDecryptedMessageTextBox.Size = new System.Drawing.Size(735, 327);
            this.connectedDecryptedMessageTextBox.TabIndex = 11;
            // 
            // connectButton
            // 
            this.connectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.connectButton.Location = new System.Drawing.Point(670, 22);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(75, 23);
            this.connectButton.TabIndex = 4;
            this.connectButton.Text = "Connect";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // previousMessageButton
            // 
            this.previousMessageButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.previousMessageButton.Location = new System.Drawing.Point(589, 51);
            this.previousMessageButton.Name = "previousMessageButton";
            this.previousMessageButton.Size = new System.Drawing.Size(75, 23);
            this.previousMessageButton.TabIndex = 3;
            this.previousMessageButton.Text = "Previous";
            this.previousMessageButton.UseVisualStyleBackColor = true;
            this.previousMessageButton.Click += new System.EventHandler(this.previousMessageButton_Click);
            // 
            // nextMessageButton
            // 
            this.nextMessageButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nextMessageButton.Location = new System.Drawing.Point(670, 51);
            this.nextMessageButton.Name = "nextMessageButton";
            this.nextMessageButton.Size = new System.Drawing.Size(75, 23);
            this.nextMessageButton.TabIndex = 2;
            this.nextMessageButton.Text = "Next";
            this.nextMessageButton.UseVisualStyleBackColor = true;
            this.nextMessageButton.Click += new System.EventHandler(this.nextMessageButton_Click);
            // 
            // connectionStringTextBox
            // 
            this.connectionStringTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.connectionStringTextBox.Location = new System.Drawing.Point(10, 24);
            this.connectionStringTextBox.Name = "connectionStringTextBox";
            this.connectionStringTextBox.Size = new System.Drawing.Size(654, 20);
            this.connectionStringTextBox.TabIndex = 1;
            // 
            // connectionStringLabel
            // 
            this.connectionStringLabel.AutoSize = true;
            this.connectionStringLabel.Location = new System.Drawing.Point(7, 7);
            this.connectionStringLabel.Name = "connectionStringLabel";
            this.connectionStringLabel.Size = new System.Drawing.Size(91, 13);
            this.connectionStringLabel.TabIndex = 0;
            this.connectionStringLabel.Text = "Connection String";
            // 
            // generateKeyTab
            // 
            this.generateKeyTab.Controls.Add(this.randomKeyTextBox);
            this.generateKeyTab.Controls.Add(this.randomKeyLabel);
            this.generateKeyTab.Controls.Add(this.generateRandomKeyButton);
            this.generateKeyTab.Location = new System.Drawing.Point(4, 22);
            this.generateKeyTab.Name = "generateKeyTab";
            this.generateKeyTab.Padding = new System.Windows.Forms.Padding(3);
            this.generateKeyTab.Size = new System.Drawing.Size(753, 426);
            this.generateKeyTab.TabIndex = 2;
            this.generateKeyTab.Text = "Generate Key";
            this.generateKeyTab.UseVisualStyleBackColor = true;
            // 
            // randomKeyTextBox
            // 
            this.randomKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.randomKeyTextBox.Location = new System.Drawing.Point(9, 26);
            this.randomKeyTextBox.Name = "randomKeyTextBox";
            this.randomKeyTextBox.Size = new System.Drawing.Size(657, 20);
            this.randomKeyTextBox.TabIndex = 13;
            // 
            // randomKeyLabel
            // 
            this.randomKeyLabel.AutoSize = true;
            this.randomKeyLabel.Location = new System.Drawing.Point(6, 9);
            this.randomKeyLabel.Name = "randomKeyLabel";
            this.randomKeyLabel.Size = new System.Drawing.Size(328, 13);
            this.randomKeyLabel.TabIndex = 12;
            this.randomKeyLabel.Text = "Generate a new, random, base64-encoded Rijndael Encryption Key:";
            // 
            // generateRandomKeyButton
            // 
            this.generateRandomKeyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.generateRandomKeyButton.Location = new System.Drawing.Point(672, 25);
            this.generateRandomKeyButton.Name = "generateRandomKeyButton";
            this.generateRandomKeyButton.Size = new System.Drawing.Size(75, 23);
            this.generateRandomKeyButton.TabIndex = 11;
            this.generateRandomKeyButton.Text = "generate";
            this.generateRandomKeyButton.UseVisualStyleBackColor = true;
            this.generateRandomKeyButton.Click += new System.EventHandler(this.generateRandomKeyButton_Click);
            // 
            // encryptContentKeyTab
            // 
            this.encryptContentKeyTab.Controls.Add(this.encodeKeyButton);
            this.encryptContentKeyTab.Controls.Add(this.separatorLabel);
            this.encryptContentKeyTab.Controls.Add(this.generateCpixWithKeySeedButton);
            this.encryptContentKeyTab.Controls.Add(this.testCertificateLabel);
            this.encryptContentKeyTab.Controls.Add(this.testCertificateButton);
            this.encryptContentKeyTab.Controls.Add(this.contentKeyResult);
            this.encryptContentKeyTab.Controls.Add(this.contentKeyResultLabel);
            this.encryptContentKeyTab.Controls.Add(this.generateWithKeySeedButton);
            this.encryptContentKeyTab.Controls.Add(this.keySeedTextBox);
            this.encryptContentKeyTab.Controls.Add(this.keySeedLabel);
            this.encryptContentKeyTab.Controls.Add(this.keyIdTextBox);
            this.encryptContentKeyTab.Controls.Add(this.keyIdLabel);
            this.encryptContentKeyTab.Location = new System.Drawing.Point(4, 22);
            this.encryptContentKeyTab.Name = "encryptContentKeyTab";
            this.encryptContentKeyTab.Size = new System.Drawing.Size(753, 426);
            this.encryptContentKeyTab.TabIndex = 3;
            this.encryptContentKeyTab.Text = "DRM Content Key";
            this.encryptContentKeyTab.UseVisualStyleBackColor = true;
            // 
            // encodeKeyButton
            // 
            this.encodeKeyButton.Location = new System.Drawing.Point(2, 85);
            this.encodeKeyButton.Name = "encodeKeyButton";
            this.encodeKeyButton.Size = new System.Drawing.Size(101, 23);
            this.encodeKeyButton.TabIndex = 25;
            this.encodeKeyButton.Text = "Encoded Key";
            this.encodeKeyButton.UseVisualStyleBackColor = true;
            this.encodeKeyButton.Click += new System.EventHandler(this.encodeKeyButton_Click);
            // 
            // separatorLabel
            // 
            this.separatorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | 
            System.Windows.Forms.AnchorStyles.Right)));
            this.separatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.separatorLabel.Location = new System.Drawing.Point(0, 362);
            this.separatorLabel.Name = "separatorLabel";
            this.separatorLabel.Size = new System.Drawing.Size(753, 2);
            this.separatorLabel.TabIndex = 24;
            // 
            // generateCpixWithKeySeedButton
            // 
            this.generateCpixWithKeySeedButton.Location = new System.Drawing.Point(216, 85);
            this.generateCpixWithKeySeedButton.Name = "generateCpixWithKeySeedButton";
            this.generateCpixWithKeySeedButton.Size = new System.Drawing.Size(101, 23);
            this.generateCpixWithKeySeedButton.TabIndex = 20;
            this.generateCpixWithKeySeedButton.Text = "CPIX document";
            this.generateCpixWithKeySeedButton.UseVisualStyleBackColor = true;
            this.generateCpixWithKeySeedButton.Click += new System.EventHandler(this.generateCpixWithKeySeedButton_Click);
            // 
            // testCertificateLabel
            // 
            this.testCertificateLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.testCertificateLabel.AutoSize = true;
            this.testCertificateLabel.Location = new System.Drawing.Point(3, 378);
            this.testCertificateLabel.Name = "testCertificateLabel";
            this.testCertificateLabel.Size = new System.Drawing.Size(510, 13);
            this.testCertificateLabel.TabIndex = 19;
            this.testCertificateLabel.Text = "Test if a CER file can be used to encrypt a key and after that if the PFX file for" +
    " it can decrypt the key again.";
            // 
            // testCertificateButton
            // 
            this.testCertificateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.testCertificateButton.Location = new System.Drawing.Point(3, 394);
            this.testCertificateButton.Name = "testCertificateButton";
            this.testCertificateButton.Size = new System.Drawing.Size(101, 23);
            this.testCertificateButton.TabIndex = 18;
            this.testCertificateButton.Text = "test certificate";
            this.testCertificateButton.UseVisualStyleBackColor = true;
            this.testCertificateButton.Click += new System.EventHandler(this.testCertificateButton_Click);
            // 
            // contentKeyResult
            // 
            this.contentKeyResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.contentKeyResult.Location = new System.Drawing.Point(2, 144);
            this.contentKeyResult.Multiline = true;
            this.contentKeyResult.Name = "contentKeyResult";
            this.contentKeyResult.Size = new System.Drawing.Size(741, 201);
            this.contentKeyResult.TabIndex = 16;
            // 
            // contentKeyResultLabel
            // 
            this.contentKeyResultLabel.AutoSize = true;
            this.contentKeyResultLabel.Location = new System.Drawing.Point(-1, 128);
            this.contentKeyResultLabel.Name = "contentKeyResultLabel";
            this.contentKeyResultLabel.Size = new System.Drawing.Size(268, 13);
            this.contentKeyResultLabel.TabIndex = 17;
            this.contentKeyResultLabel.Text = "Result: Base64 Encoded Content Key/CPIX document:";
            // 
            // generateWithKeySeedButton
            // 
            this.generateWithKeySeedButton.Location = new System.Drawing.Point(109, 85);
            this.generateWithKeySeedButton.Name = "generateWithKeySeedButton";
            this.generateWithKeySeedButton.Size = new System.Drawing.Size(101, 23);
            this.generateWithKeySeedButton.TabIndex = 12;
            this.generateWithKeySeedButton.Text = "Protected Key";
            this.generateWithKeySeedButton.UseVisualStyleBackColor = true;
            this.generateWithKeySeedButton.Click += new System.EventHandler(this.generateWithKeySeedButton_Click);
            // 
            // keySeedTextBox
            // 
            this.keySeedTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.keySeedTextBox.Location = new System.Drawing.Point(3, 59);
            this.keySeedTextBox.Name = "keySeedTextBox";
            this.keySeedTextBox.Size = new System.Drawing.Size(741, 20);
            this.keySeedTextBox.TabIndex = 6;
            this.keySeedTextBox.Text = "8888000000000000000000000000000000000000";
            // 
            // keySeedLabel
            // 
            this.keySeedLabel.AutoSize = true;
            this.keySeedLabel.Location = new System.Drawing.Point(0, 43);
            this.keySeedLabel.Name = "keySeedLabel";
            this.keySeedLabel.Size = new System.Drawing.Size(92, 13);
            this.keySeedLabel.TabIndex = 7;
            this.keySeedLabel.Text = "Base64 Key Seed";
            // 
            // keyIdTextBox
            // 
            this.keyIdTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.keyIdTextBox.Location = new System.Drawing.Point(3, 19);
            this.keyIdTextBox.Name = "keyIdTextBox";
            this.keyIdTextBox.Size = new System.Drawing.Size(741, 20);
            this.keyIdTextBox.TabIndex = 1;
            this.keyIdTextBox.Text = "7d4413fb-a250-47bf-934b-a943dc8ef314";
            // 
            // keyIdLabel
            // 
            this.keyIdLabel.AutoSize = true;
            this.keyIdLabel.Location = new System.Drawing.Point(0, 3);
            this.keyIdLabel.Name = "keyIdLabel";
            this.keyIdLabel.Size = new System.Drawing.Size(39, 13);
            this.keyIdLabel.TabIndex = 5;
            this.keyIdLabel.Text = "Key ID";
            // 
            // keyserverTab
            // 
            this.keyserverTab.Controls.Add(this.certThumbprintLabel);
            this.keyserverTab.Controls.Add(this.certThumbprintCaptionLabel);
            this.keyserverTab.Controls.Add(this.generateCpixKeyServerButton);
            this.keyserverTab.Controls.Add(this.keyServerCpixTextBox);
            this.keyserverTab.Controls.Add(this.keyServerCpixLabel);
            this.keyserverTab.Controls.Add(this.keySeedIdTextBox);
            this.keyserverTab.Controls.Add(this.keySeedIdLabel);
            this.keyserverTab.Controls.Add(this.mgmtKeyTextBox);
            this.keyserverTab.Controls.Add(this.mgmtKeyLabel);
            this.keyserverTab.Controls.Add(this.tenantIdTextBox);
            this.keyserverTab.Controls.Add(this.tenantIdLabel);
            this.keyserverTab.Controls.Add(this.baseApiUrlTextBox);
            this.keyserverTab.Controls.Add(this.baseApiUrlLabel);
            this.keyserverTab.Location = new System.Drawing.Point(4, 22);
            this.keyserverTab.Name = "keyserverTab";
            this.keyserverTab.Size = new System.Drawing.Size(753, 426);
            this.keyserverTab.TabIndex = 4;
            this.keyserverTab.Text = "Key Server CPIX";
            this.keyserverTab.UseVisualStyleBackColor = true;
            // 
            // certThumbprintLabel
            // 
            this.certThumbprintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.certThumbprintLabel.AutoSize = true;
            this.certThumbprintLabel.Location = new System.Drawing.Point(202, 405);
            this.certThumbprintLabel.Name = "certThumbprintLabel";
            this.certThumbprintLabel.Size = new System.Drawing.Size(0, 13);
            this.certThumbprintLabel.TabIndex = 25;
            // 
            // certThumbprintCaptionLabel
            // 
            this.certThumbprintCaptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.certThumbprintCaptionLabel.AutoSize = true;
            this.certThumbprintCaptionLabel.Location = new System.Drawing.Point(110, 405);
            this.certThumbprintCaptionLabel.Name = "certThumbprintCaptionLabel";
            this.certThumbprintCaptionLabel.Size = new System.Drawing.Size(85, 13);
            this.certThumbprintCaptionLabel.TabIndex = 24;
            this.certThumbprintCaptionLabel.Text = "Cert Thumbprint:";
            // 
            // generateCpixKeyServerButton
            // 
            this.generateCpixKeyServerButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.generateCpixKeyServerButton.Location = new System.Drawing.Point(3, 400);
            this.generateCpixKeyServerButton.Name = "generateCpixKeyServerButton";
            this.generateCpixKeyServerButton.Size = new System.Drawing.Size(101, 23);
            this.generateCpixKeyServerButton.TabIndex = 23;
            this.generateCpixKeyServerButton.Text = "CPIX document";
            this.generateCpixKeyServerButton.UseVisualStyleBackColor = true;
            this.generateCpixKeyServerButton.Click += new System.EventHandler(this.generateCpixKeyServerButton_Click);
            // 
            // keyServerCpixTextBox
            // 
            this.keyServerCpixTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.keyServerCpixTextBox.Location = new System.Drawing.Point(3, 184);
            this.keyServerCpixTextBox.Multiline = true;
            this.keyServerCpixTextBox.Name = "keyServerCpixTextBox";
            this.keyServerCpixTextBox.Size = new System.Drawing.Size(741, 210);
            this.keyServerCpixTextBox.TabIndex = 21;
            // 
            // keyServerCpixLabel
            // 
            this.keyServerCpixLabel.AutoSize = true;
            this.keyServerCpixLabel.Location = new System.Drawing.Point(0, 168);
            this.keyServerCpixLabel.Name = "keyServerCpixLabel";
            this.keyServerCpixLabel.Size = new System.Drawing.Size(268, 13);
            this.keyServerCpixLabel.TabIndex = 22;
            this.keyServerCpixLabel.Text = "Result: Base64 Encoded Content Key/CPIX document:";
            // 
            // keySeedIdTextBox
            // 
            this.keySeedIdTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.keySeedIdTextBox.Location = new System.Drawing.Point(3, 141);
            this.keySeedIdTextBox.Name = "keySeedIdTextBox";
            this.keySeedIdTextBox.Size = new System.Drawing.Size(741, 20);
            this.keySeedIdTextBox.TabIndex = 14;
            this.keySeedIdTextBox.Text = "11111111-1111-1111-1111-111111111111";
            // 
            // keySeedIdLabel
            // 
            this.keySeedIdLabel.AutoSize = true;
            this.keySeedIdLabel.Location = new System.Drawing.Point(0, 125);
            this.keySeedIdLabel.Name = "keySeedIdLabel";
            this.keySeedIdLabel.Size = new System.Drawing.Size(67, 13);
            this.keySeedIdLabel.TabIndex = 15;
            this.keySeedIdLabel.Text = "Key Seed ID";
            // 
            // mgmtKeyTextBox
            // 
            this.mgmtKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mgmtKeyTextBox.Location = new System.Drawing.Point(3, 101);
            this.mgmtKeyTextBox.Name = "mgmtKeyTextBox";
            this.mgmtKeyTextBox.Size = new System.Drawing.Size(741, 20);
            this.mgmtKeyTextBox.TabIndex = 12;
            this.mgmtKeyTextBox.Text = "00000000-0000-0000-0000-000000000000";
            // 
            // mgmtKeyLabel
            // 
            this.mgmtKeyLabel.AutoSize = true;
            this.mgmtKeyLabel.Location = new System.Drawing.Point(0, 85);
            this.mgmtKeyLabel.Name = "mgmtKeyLabel";
            this.mgmtKeyLabel.Size = new System.Drawing.Size(90, 13);
            this.mgmtKeyLabel.TabIndex = 13;
            this.mgmtKeyLabel.Text = "Management Key";
            // 
            // tenantIdTextBox
            // 
            this.tenantIdTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tenantIdTextBox.Location = new System.Drawing.Point(3, 60);
            this.tenantIdTextBox.Name = "tenantIdTextBox";
            this.tenantIdTextBox.Size = new System.Drawing.Size(741, 20);
            this.tenantIdTextBox.TabIndex = 10;
            this.tenantIdTextBox.Text = "00000000-0000-0000-0000-000000000000";
            // 
            // tenantIdLabel
            // 
            this.tenantIdLabel.AutoSize = true;
            this.tenantIdLabel.Location = new System.Drawing.Point(0, 44);
            this.tenantIdLabel.Name = "tenantIdLabel";
            this.tenantIdLabel.Size = new System.Drawing.Size(55, 13);
            this.tenantIdLabel.TabIndex = 11;
            this.tenantIdLabel.Text = "Tenant ID";
            // 
            // baseApiUrlTextBox
            // 
            this.baseApiUrlTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.baseApiUrlTextBox.Location = new System.Drawing.Point(3, 20);
            this.baseApiUrlTextBox.Name = "baseApiUrlTextBox";
            this.baseApiUrlTextBox.Size = new System.Drawing.Size(741, 20);
            this.baseApiUrlTextBox.TabIndex = 8;
            this.baseApiUrlTextBox.Text = "https://key-server-management.example/api";
            // 
            // baseApiUrlLabel
            // 
            this.baseApiUrlLabel.AutoSize = true;
            this.baseApiUrlLabel.Location = new System.Drawing.Point(0, 4);
            this.baseApiUrlLabel.Name = "baseApiUrlLabel";
            this.baseApiUrlLabel.Size = new System.Drawing.Size(131, 13);
            this.baseApiUrlLabel.TabIndex = 9;
            this.baseApiUrlLabel.Text = "Key Server Base API URL";
            // 
            // encryptCredentialsTab
            // 
            this.encryptCredentialsTab.Controls.Add(this.protectedCredentialsResultTextBox);
            this.encryptCredentialsTab.Controls.Add(this.protectedCredentialsResultLabel);
            this.encryptCredentialsTab.Controls.Add(this.protectCredentialsButton);
            this.encryptCredentialsTab.Controls.Add(this.credentialsTextBox);
            this.encryptCredentialsTab.Controls.Add(this.credentialsLabel);
            this.encryptCredentialsTab.Location = new System.Drawing.Point(4, 22);
            this.encryptCredentialsTab.Name = "encryptCredentialsTab";
            this.encryptCredentialsTab.Size = new System.Drawing.Size(753, 426);
            this.encryptCredentialsTab.TabIndex = 5;
            this.encryptCredentialsTab.Text = "Encrypt Credentials";
            this.encryptCredentialsTab.UseVisualStyleBackColor = true;
            // 
            // protectedCredentialsResultTextBox
            // 
            this.protectedCredentialsResultTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.protectedCredentialsResultTextBox.Location = new System.Drawing.Point(4, 92);
            this.protectedCredentialsResultTextBox.Multiline = true;
            this.protectedCredentialsResultTextBox.Name = "protectedCredentialsResultTextBox";
            this.protectedCredentialsResultTextBox.Size = new System.Drawing.Size(741, 210);
            this.protectedCredentialsResultTextBox.TabIndex = 29;
            // 
            // protectedCredentialsResultLabel
            // 
            this.protectedCredentialsResultLabel.AutoSize = true;
            this.protectedCredentialsResultLabel.Location = new System.Drawing.Point(1, 76);
            this.protectedCredentialsResultLabel.Name = "protectedCredentialsResultLabel";
            this.protectedCredentialsResultLabel.Size = new System.Drawing.Size(94, 13);
            this.protectedCredentialsResultLabel.TabIndex = 30;
            this.protectedCredentialsResultLabel.Text = "Result: Encrypted ";
            // 
            // protectCredentialsButton
            // 
            this.protectCredentialsButton.Location = new System.Drawing.Point(4, 48);
            this.protectCredentialsButton.Name = "protectCredentialsButton";
            this.protectCredentialsButton.Size = new System.Drawing.Size(101, 23);
            this.protectCredentialsButton.TabIndex = 28;
            this.protectCredentialsButton.Text = "Protect";
            this.protectCredentialsButton.UseVisualStyleBackColor = true;
            this.protectCredentialsButton.Click += new System.EventHandler(this.protectCredentialsButton_Click);
            // 
            // credentialsTextBox
            // 
            this.credentialsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.credentialsTextBox.Location = new System.Drawing.Point(4, 22);
            this.credentialsTextBox.Name = "credentialsTextBox";
            this.credentialsTextBox.Size = new System.Drawing.Size(741, 20);
            this.credentialsTextBox.TabIndex = 26;
            // 
            // credentialsLabel
            // 
            this.credentialsLabel.AutoSize = true;
            this.credentialsLabel.Location = new System.Drawing.Point(1, 6);
            this.credentialsLabel.Name = "credentialsLabel";
            this.credentialsLabel.Size = new System.Drawing.Size(107, 13);
            this.credentialsLabel.TabIndex = 27;
            this.credentialsLabel.Text = "Credentials to protect";
            // 
            // encryptFileTab
            // 
            this.encryptFileTab.Controls.Add(this.decryptFileButton);
            this.encryptFileTab.Controls.Add(this.encryptFileIvTextBox);
            this.encryptFileTab.Controls.Add(this.encryptFileIvLabel);
            this.encryptFileTab.Controls.Add(this.encryptFileButton);
            this.encryptFileTab.Controls.Add(this.encryptFileKeyTextBox);
            this.encryptFileTab.Controls.Add(this.encryptFileKeyLabel);
            this.encryptFileTab.Location = new System.Drawing.Point(4, 22);
            this.encryptFileTab.Name = "encryptFileTab";
            this.encryptFileTab.Padding = new System.Windows.Forms.Padding(3);
            this.encryptFileTab.Size = new System.Drawing.Size(753, 426);
            this.encryptFileTab.TabIndex = 6;
            this.encryptFileTab.Text = "Encrypt File";
            this.encryptFileTab.UseVisualStyleBackColor = true;
            // 
            // decryptFileButton
            // 
            this.decryptFileButton.Location = new System.Drawing.Point(112, 99);
            this.decryptFileButton.Name = "decryptFileButton";
            this.decryptFileButton.Size = new System.Drawing.Size(101, 23);
            this.decryptFileButton.TabIndex = 34;
            this.decryptFileButton.Text = "Decrypt File";
            this.decryptFileButton.UseVisualStyleBackColor = true;
            this.decryptFileButton.Click += new System.EventHandler(this.decryptFileButton_Click);
            // 
            // encryptFileIvTextBox
            // 
            this.encryptFileIvTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.encryptFileIvTextBox.Location = new System.Drawing.Point(6, 64);
            this.encryptFileIvTextBox.Name = "encryptFileIvTextBox";
            this.encryptFileIvTextBox.Size = new System.Drawing.Size(741, 20);
            this.encryptFileIvTextBox.TabIndex = 32;
            this.encryptFileIvTextBox.Text = "AAECAwQFBgcICQoLDA0ODw==";
            // 
            // encryptFileIvLabel
            // 
            this.encryptFileIvLabel.AutoSize = true;
            this.encryptFileIvLabel.Location = new System.Drawing.Point(3, 48);
            this.encryptFileIvLabel.Name = "encryptFileIvLabel";
            this.encryptFileIvLabel.Size = new System.Drawing.Size(100, 13);
            this.encryptFileIvLabel.TabIndex = 33;
            this.encryptFileIvLabel.Text = "Base64 IV (16 byte)";
            // 
            // encryptFileButton
            // 
            this.encryptFileButton.Location = new System.Drawing.Point(5, 99);
            this.encryptFileButton.Name = "encryptFileButton";
            this.encryptFileButton.Size = new System.Drawing.Size(101, 23);
            this.encryptFileButton.TabIndex = 31;
            this.encryptFileButton.Text = "Encrypt File";
            this.encryptFileButton.UseVisualStyleBackColor = true;
            this.encryptFileButton.Click += new System.EventHandler(this.encryptFileButton_Click);
            // 
            // encryptFileKeyTextBox
            // 
            this.encryptFileKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.encryptFileKeyTextBox.Location = new System.Drawing.Point(6, 23);
            this.encryptFileKeyTextBox.Name = "encryptFileKeyTextBox";
            this.encryptFileKeyTextBox.Size = new System.Drawing.Size(741, 20);
            this.encryptFileKeyTextBox.TabIndex = 29;
            this.encryptFileKeyTextBox.Text = "AAECAwQFBgcICQoLDA0ODxAREhMUFRYXGBkaGxwdHh8=";
            // 
            // encryptFileKeyLabel
            // 
            this.encryptFileKeyLabel.AutoSize = true;
            this.encryptFileKeyLabel.Location = new System.Drawing.Point(3, 7);
            this.encryptFileKeyLabel.Name = "encryptFileKeyLabel";
            this.encryptFileKeyLabel.Size = new System.Drawing.Size(236, 13);
            this.encryptFileKeyLabel.TabIndex = 30;
            this.encryptFileKeyLabel.Text = "Base64 Key (e.g. 32 bytes for 256 bit length key)";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(785, 470);
            this.Controls.Add(this.tabControl);
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.Text = "Contoso ALSAVEX - Encryption Tool";
            this.tabControl.ResumeLayout(false);
            this.manualTab.ResumeLayout(false);
            this.manualTab.PerformLayout();
            this.connectedTab.ResumeLayout(false);
            this.connectedTab.PerformLayout();
            this.generateKeyTab.ResumeLayout(false);
            this.generateKeyTab.PerformLayout();
            this.encryptContentKeyTab.ResumeLayout(false);
            this.encryptContentKeyTab.PerformLayout();
            this.keyserverTab.ResumeLayout(false);
            this.keyserverTab.PerformLayout();
            this.encryptCredentialsTab.ResumeLayout(false);
            this.encryptCredentialsTab.PerformLayout();
            this.encryptFileTab.ResumeLayout(false);
            this.encryptFileTab.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        
        private System.Windows.Forms.Button decryptButton;
        private System.Windows.Forms.TextBox manualEncryptedMessageTextBox;
        private System.Windows.Forms.Label encryptedMessageLabel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage manualTab;
        private System.Windows.Forms.TabPage connectedTab;
        private System.Windows.Forms.Button previousMessageButton;
        private System.Windows.Forms.Button nextMessageButton;
        private System.Windows.Forms.TextBox connectionStringTextBox;
        private System.Windows.Forms.Label connectionStringLabel;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.TextBox manualEncryptionKeyTextBox;
        private System.Windows.Forms.Label manualEncryptionKeyLabel;
        private System.Windows.Forms.Label decryptedMessageLabel;
        private System.Windows.Forms.TextBox manualDecryptedMessageTextBox;
        private System.Windows.Forms.TextBox connectedEncryptionKeyTextBox;
        private System.Windows.Forms.Label connectedEncryptionKeyLabel;
        private System.Windows.Forms.Label connectedDecryptedMessageLabel;
        private System.Windows.Forms.TextBox connectedDecryptedMessageTextBox;
        private System.Windows.Forms.TabPage generateKeyTab;
        private System.Windows.Forms.TextBox randomKeyTextBox;
        private System.Windows.Forms.Label randomKeyLabel;
        private System.Windows.Forms.Button generateRandomKeyButton;
        private System.Windows.Forms.TabPage encryptContentKeyTab;
        private System.Windows.Forms.TextBox keyIdTextBox;
        private System.Windows.Forms.Label keyIdLabel;
        private System.Windows.Forms.TextBox contentKeyResult;
        private System.Windows.Forms.Label contentKeyResultLabel;
        private System.Windows.Forms.Button generateWithKeySeedButton;
        private System.Windows.Forms.TextBox keySeedTextBox;
        private System.Windows.Forms.Label keySeedLabel;
        private System.Windows.Forms.Label testCertificateLabel;
        private System.Windows.Forms.Button testCertificateButton;
        private System.Windows.Forms.Button generateCpixWithKeySeedButton;
        private System.Windows.Forms.Label separatorLabel;
        private System.Windows.Forms.Button encodeKeyButton;
        private System.Windows.Forms.TabPage keyserverTab;
        private System.Windows.Forms.Button generateCpixKeyServerButton;
        private System.Windows.Forms.TextBox keyServerCpixTextBox;
        private System.Windows.Forms.Label keyServerCpixLabel;
        private System.Windows.Forms.TextBox keySeedIdTextBox;
        private System.Windows.Forms.Label keySeedIdLabel;
        private System.Windows.Forms.TextBox mgmtKeyTextBox;
        private System.Windows.Forms.Label mgmtKeyLabel;
        private System.Windows.Forms.TextBox tenantIdTextBox;
        private System.Windows.Forms.Label tenantIdLabel;
        private System.Windows.Forms.TextBox baseApiUrlTextBox;
        private System.Windows.Forms.Label baseApiUrlLabel;
        private System.Windows.Forms.Label certThumbprintLabel;
        private System.Windows.Forms.Label certThumbprintCaptionLabel;
        private System.Windows.Forms.TabPage encryptCredentialsTab;
        private System.Windows.Forms.TextBox protectedCredentialsResultTextBox;
        private System.Windows.Forms.Label protectedCredentialsResultLabel;
        private System.Windows.Forms.Button protectCredentialsButton;
        private System.Windows.Forms.TextBox credentialsTextBox;
        private System.Windows.Forms.Label credentialsLabel;
        private System.Windows.Forms.TabPage encryptFileTab;
        private System.Windows.Forms.Button encryptFileButton;
        private System.Windows.Forms.TextBox encryptFileKeyTextBox;
        private System.Windows.Forms.Label encryptFileKeyLabel;
        private System.Windows.Forms.TextBox encryptFileIvTextBox;
        private System.Windows.Forms.Label encryptFileIvLabel;
        private System.Windows.Forms.Button decryptFileButton;
    }

}
