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
            this.label1 = new System.Windows.Forms.Label();
            this.decryptedMessageLabel = new System.Windows.Forms.Label();
            this.manualDecryptedMessageTextBox = new System.Windows.Forms.TextBox();
            this.connectedTab = new System.Windows.Forms.TabPage();
            this.connectedEncryptionKeyTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.connectedDecryptedMessageTextBox = new System.Windows.Forms.TextBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.previousMessageButton = new System.Windows.Forms.Button();
            this.nextMessageButton = new System.Windows.Forms.Button();
            this.connectionStringTextBox = new System.Windows.Forms.TextBox();
            this.connectionStringLabel = new System.Windows.Forms.Label();
            this.generateKeyTab = new System.Windows.Forms.TabPage();
            this.randomKeyTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.generateRandomKeyButton = new System.Windows.Forms.Button();
            this.encryptContentKeyTab = new System.Windows.Forms.TabPage();
            this.encodeKeyButton = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.generateCpixWithKeySeedButton = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.testCertificateButton = new System.Windows.Forms.Button();
            this.contentKeyResult = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.generateWithKeySeedButton = new System.Windows.Forms.Button();
            this.keySeedTextBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.keyIdTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.keyserverTab = new System.Windows.Forms.TabPage();
            this.certThumbprintLabel = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.generateCpixKeyServerButton = new System.Windows.Forms.Button();
            this.keyServerCpixTextBox = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.keySeedIdTextBox = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.mgmtKeyTextBox = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.tenantIdTextBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.baseApiUrlTextBox = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.encryptCredentialsTab = new System.Windows.Forms.TabPage();
            this.protectedCredentialsResultTextBox = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.protectCredentialsButton = new System.Windows.Forms.Button();
            this.credentialsTextBox = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.encryptFileTab = new System.Windows.Forms.TabPage();
            this.decryptFilePasswordButton = new System.Windows.Forms.Button();
            this.encryptFileIvTextBox = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.encryptFilePasswordButton = new System.Windows.Forms.Button();
            this.encryptFileKeyTextBox = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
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
            this.manualTab.Controls.Add(this.label1);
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
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 361);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(119, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Rijndael Encryption Key";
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
            this.connectedTab.Controls.Add(this.label2);
            this.connectedTab.Controls.Add(this.label3);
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
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(119, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "Rijndael Encryption Key";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 77);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(102, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "Decrypted Message";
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
            this.previousMessageButton.Click += new System.EventHandler(this.previousButton_Click);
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
            this.generateKeyTab.Controls.Add(this.label4);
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
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(328, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Generate a new, random, base64-encoded Rijndael Encryption Key:";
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
            this.encryptContentKeyTab.Controls.Add(this.label11);
            this.encryptContentKeyTab.Controls.Add(this.generateCpixWithKeySeedButton);
            this.encryptContentKeyTab.Controls.Add(this.label9);
            this.encryptContentKeyTab.Controls.Add(this.testCertificateButton);
            this.encryptContentKeyTab.Controls.Add(this.contentKeyResult);
            this.encryptContentKeyTab.Controls.Add(this.label8);
            this.encryptContentKeyTab.Controls.Add(this.generateWithKeySeedButton);
            this.encryptContentKeyTab.Controls.Add(this.keySeedTextBox);
            this.encryptContentKeyTab.Controls.Add(this.label6);
            this.encryptContentKeyTab.Controls.Add(this.keyIdTextBox);
            this.encryptContentKeyTab.Controls.Add(this.label5);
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
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | 
            System.Windows.Forms.AnchorStyles.Right)));
            this.label11.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label11.Location = new System.Drawing.Point(0, 362);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(753, 2);
            this.label11.TabIndex = 24;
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
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(3, 378);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(510, 13);
            this.label9.TabIndex = 19;
            this.label9.Text = "Test if a CER file can be used to encrypt a key and after that if the PFX file for" +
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
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(-1, 128);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(268, 13);
            this.label8.TabIndex = 17;
            this.label8.Text = "Result: Base64 Encoded Content Key/CPIX document:";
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
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(0, 43);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(92, 13);
            this.label6.TabIndex = 7;
            this.label6.Text = "Base64 Key Seed";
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
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(0, 3);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(39, 13);
            this.label5.TabIndex = 5;
            this.label5.Text = "Key ID";
            // 
            // keyserverTab
            // 
            this.keyserverTab.Controls.Add(this.certThumbprintLabel);
            this.keyserverTab.Controls.Add(this.label15);
            this.keyserverTab.Controls.Add(this.generateCpixKeyServerButton);
            this.keyserverTab.Controls.Add(this.keyServerCpixTextBox);
            this.keyserverTab.Controls.Add(this.label14);
            this.keyserverTab.Controls.Add(this.keySeedIdTextBox);
            this.keyserverTab.Controls.Add(this.label13);
            this.keyserverTab.Controls.Add(this.mgmtKeyTextBox);
            this.keyserverTab.Controls.Add(this.label12);
            this.keyserverTab.Controls.Add(this.tenantIdTextBox);
            this.keyserverTab.Controls.Add(this.label7);
            this.keyserverTab.Controls.Add(this.baseApiUrlTextBox);
            this.keyserverTab.Controls.Add(this.label10);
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
            // label15
            // 
            this.label15.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(110, 405);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(85, 13);
            this.label15.TabIndex = 24;
            this.label15.Text = "Cert Thumbprint:";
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
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(0, 168);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(268, 13);
            this.label14.TabIndex = 22;
            this.label14.Text = "Result: Base64 Encoded Content Key/CPIX document:";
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
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(0, 125);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(67, 13);
            this.label13.TabIndex = 15;
            this.label13.Text = "Key Seed ID";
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
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(0, 85);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(90, 13);
            this.label12.TabIndex = 13;
            this.label12.Text = "Management Key";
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
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(0, 44);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(55, 13);
            this.label7.TabIndex = 11;
            this.label7.Text = "Tenant ID";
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
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(0, 4);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(131, 13);
            this.label10.TabIndex = 9;
            this.label10.Text = "Key Server Base API URL";
            // 
            // encryptCredentialsTab
            // 
            this.encryptCredentialsTab.Controls.Add(this.protectedCredentialsResultTextBox);
            this.encryptCredentialsTab.Controls.Add(this.label17);
            this.encryptCredentialsTab.Controls.Add(this.protectCredentialsButton);
            this.encryptCredentialsTab.Controls.Add(this.credentialsTextBox);
            this.encryptCredentialsTab.Controls.Add(this.label16);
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
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(1, 76);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(94, 13);
            this.label17.TabIndex = 30;
            this.label17.Text = "Result: Encrypted ";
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
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(1, 6);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(107, 13);
            this.label16.TabIndex = 27;
            this.label16.Text = "Credentials to protect";
            // 
            // encryptFileTab
            // 
            this.encryptFileTab.Controls.Add(this.decryptFilePasswordButton);
            this.encryptFileTab.Controls.Add(this.encryptFileIvTextBox);
            this.encryptFileTab.Controls.Add(this.label19);
            this.encryptFileTab.Controls.Add(this.encryptFilePasswordButton);
            this.encryptFileTab.Controls.Add(this.encryptFileKeyTextBox);
            this.encryptFileTab.Controls.Add(this.label18);
            this.encryptFileTab.Location = new System.Drawing.Point(4, 22);
            this.encryptFileTab.Name = "encryptFileTab";
            this.encryptFileTab.Padding = new System.Windows.Forms.Padding(3);
            this.encryptFileTab.Size = new System.Drawing.Size(753, 426);
            this.encryptFileTab.TabIndex = 6;
            this.encryptFileTab.Text = "Encrypt File";
            this.encryptFileTab.UseVisualStyleBackColor = true;
            // 
            // decryptFilePasswordButton
            // 
            this.decryptFilePasswordButton.Location = new System.Drawing.Point(112, 99);
            this.decryptFilePasswordButton.Name = "decryptFilePasswordButton";
            this.decryptFilePasswordButton.Size = new System.Drawing.Size(101, 23);
            this.decryptFilePasswordButton.TabIndex = 34;
            this.decryptFilePasswordButton.Text = "Decrypt File";
            this.decryptFilePasswordButton.UseVisualStyleBackColor = true;
            this.decryptFilePasswordButton.Click += new System.EventHandler(this.decryptFilePasswordButton_Click);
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
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(3, 48);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(100, 13);
            this.label19.TabIndex = 33;
            this.label19.Text = "Base64 IV (16 byte)";
            // 
            // encryptFilePasswordButton
            // 
            this.encryptFilePasswordButton.Location = new System.Drawing.Point(5, 99);
            this.encryptFilePasswordButton.Name = "encryptFilePasswordButton";
            this.encryptFilePasswordButton.Size = new System.Drawing.Size(101, 23);
            this.encryptFilePasswordButton.TabIndex = 31;
            this.encryptFilePasswordButton.Text = "Encrypt File";
            this.encryptFilePasswordButton.UseVisualStyleBackColor = true;
            this.encryptFilePasswordButton.Click += new System.EventHandler(this.encryptFilePasswordButton_Click);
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
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(3, 7);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(236, 13);
            this.label18.TabIndex = 30;
            this.label18.Text = "Base64 Key (e.g. 32 bytes for 256 bit length key)";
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
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label decryptedMessageLabel;
        private System.Windows.Forms.TextBox manualDecryptedMessageTextBox;
        private System.Windows.Forms.TextBox connectedEncryptionKeyTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox connectedDecryptedMessageTextBox;
        private System.Windows.Forms.TabPage generateKeyTab;
        private System.Windows.Forms.TextBox randomKeyTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button generateRandomKeyButton;
        private System.Windows.Forms.TabPage encryptContentKeyTab;
        private System.Windows.Forms.TextBox keyIdTextBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox contentKeyResult;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button generateWithKeySeedButton;
        private System.Windows.Forms.TextBox keySeedTextBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button testCertificateButton;
        private System.Windows.Forms.Button generateCpixWithKeySeedButton;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button encodeKeyButton;
        private System.Windows.Forms.TabPage keyserverTab;
        private System.Windows.Forms.Button generateCpixKeyServerButton;
        private System.Windows.Forms.TextBox keyServerCpixTextBox;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox keySeedIdTextBox;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox mgmtKeyTextBox;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox tenantIdTextBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox baseApiUrlTextBox;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label certThumbprintLabel;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TabPage encryptCredentialsTab;
        private System.Windows.Forms.TextBox protectedCredentialsResultTextBox;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Button protectCredentialsButton;
        private System.Windows.Forms.TextBox credentialsTextBox;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TabPage encryptFileTab;
        private System.Windows.Forms.Button encryptFilePasswordButton;
        private System.Windows.Forms.TextBox encryptFileKeyTextBox;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox encryptFileIvTextBox;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Button decryptFilePasswordButton;
    }

}
