namespace TabCommon {
    /// <summary>
    /// Values are explicit, so member order does not matter. Stored as ushort, range 0 to 0xFFFF.
    /// </summary>
    public enum DeviceType : ushort {
        DEV_ANYTYPE = 0xFFFF,       // any type
        DEV_BMZSYSTEM = 0xFFFE,     // entire fire control panel
        DEV_INTERNAL = 0xFFFD,      // internal
        /// <summary>
        /// Each _H member in this 0x01xx block lies exactly 0x59 above its plain counterpart, e.g.
        /// DEV_BMZ_H 0x0105 and DEV_BMZ 0x00AC.
        /// </summary>
        DEV_WBSYS = 0x010F,	        // virtual items
        DEV_VIRT_IN = 0x010E,       // virtual inputs
        DEV_IMTINT = 0x010D,        // intelligent intern sensors
        DEV_SENSOR = 0x010C,        // intelligent sensors
        DEV_IMTIN = 0x010B,	        // intelligent inputs
        DEV_GMTTAST = 0x010A,       // entries of the lcd keypad
        DEV_FBFTAST_H = 0x0109,     // keys of the fire panel part
        DEV_COM_EDP_H = 0x0108,     // COM-EDP
        DEV_PRLTG_H = 0x0107,       // forwarding
        DEV_REV_H = 0x0106,         // functional store with dial
        DEV_BMZ_H = 0x0105,         // fire panel
        DEV_AK_DBM_H = 0x0104,      // panel with protocol
        DEV_RS232_H = 0x0103,       // two device serial I/O
        DEV_NETZ_ESSER_H = 0x0102,  // power supply unit ESSER
        DEV_UE_ESSER_H = 0x0101,    // monitoring unit ESSER
        DEV_UE_NF_H = 0x0100,       // monitor without power failure

        SYS_INFO = 0x00FF,          // message type SYS_INFO
                                    
        DEV_UE = 0x00FE,            // monitor
        DEV_AK = 0x00FD,            // panel
        DEV_LOOP = 0x00FC,          // line
        DEV_EARTH = 0x00FB,         // earth fault monitoring
        DEV_NETZ = 0x00FA,          // power supply unit
        DEV_AKKU = 0x00F9,          // battery
        DEV_COM = 0x00F8,           // COM bus
        DEV_SYS = 0x00F7,           // system bus
        DEV_UE_F = 0x00F6,          // monitor panel part
        DEV_AK_F = 0x00F5,          // panel part
        DEV_IN = 0x00F4,            // input
        DEV_OUT = 0x00F3,           // output
        DEV_AE = 0x00F2,            // ATS
        DEV_NETW = 0x00F1,          // network operation
        DEV_FSD = 0x00F0,           // remote station
        DEV_UE_T = 0x00EF,          // monitor element
        DEV_ERKUND = 0x00EE,        // reconnaissance line
        DEV_SI = 0x00ED,            // Sirene
        DEV_SERIF = 0x00EC,         // serial interface
        DEV_PARIF = 0x00EB,         // parallel interface
        DEV_BFST = 0x00EA,          // firefighter operating panteldevice
        DEV_LOESCH = 0x00E9,        // extinguishing control
        DEV_NETD = 0x00E8,          // grid monitoring
        DEV_COPRO = 0x00E7,         // enable door opener
        DEV_IFAM = 0x00E6,          // IFAM function machine
        DEV_FUSE = 0x00E5,          // fuse
        DEV_LINE = 0x00E4,          // line
        DEV_OV = 0x00E3,            // voltage
        DEV_EXT = 0x00E2,           // extinguishing
        DEV_ABF = 0x00E1,           // button
        DEV_FBF = 0x00E0,           // fire panel
        DEV_UZ = 0x00DF,            // time Control
        DEV_FSE = 0x00DE,           // CAN bus
        DEV_FSD_EN = 0x00DD,        // CAN element
        DEV_DECKEL = 0x00DC,        // lid
        DEV_OUT_A = 0x00DB,         // output analog
        DEV_BLITZL = 0x00DA,        // lightning positions
        DEV_SUMMER = 0x00D9,        // buzzer
        DEV_CTRL = 0x00D8,          // display controller
        DEV_ALORG = 0x00D7,         // automatic alert
        DEV_LPT = 0x00D6,           // printer
        DEV_LB = 0x00D5,            // loudspeaker connection
        DEV_TUER = 0x00D4,          // door opener
        DEV_USER = 0x00D3,          // access management
        DEV_MEM = 0x00D2,           // memory card
        DEV_SPRK = 0x00D1,          // extinguishing device
        DEV_MODUL = 0x00D0,         // module
        DEV_MELD = 0x00CF,          // Submitter
        DEV_GRP = 0x00CE,           // group
        DEV_P_IN = 0x00CD,          // pulsed input
        DEV_BEREICH = 0x00CC,       // Melderbereich
        /// <summary>
        /// 0x00CB is not assigned to any member.
        /// </summary>
        DEV_ADR32 = 0x00CA,         // 32 address
        DEV_ADR16 = 0x00C9,         // 16 address
        DEV_LOGO = 0x00C8,          // logo
        DEV_GRPMELD = 0x00C7,       // group report
        DEV_PROTOCOL = 0x00C6,      // logbook
        DEV_MB_IN = 0x00C5,         // mailbox input
        DEV_MB_OUT = 0x00C4,        // mailbox output
        DEV_MB = 0x00C3,            // mailbox
        DEV_LI = 0x00C2,            // loop interface card
        DEV_PSB = 0x00C1,           // software filter test
        DEV_UEF = 0x00C0,           // monitor the fire panel part
        DEV_FM = 0x00BF,            // sub-panel
        DEV_RAL = 0x00BE,           // start of the dome
        DEV_NETZAKKU = 0x00BD,      // power supply unit / battery
        DEV_BSE = 0x00BC,	        // alarm management
        DEV_BPA = 0x00BB,	        // alarm level
        DEV_SE = 0x00BA,            // target fire department
        DEV_RS_OUT = 0x00B9,        // RS output
        DEV_AREA = 0x00B8,	        // fire alarm system (Fire Area Network)
        DEV_PAGER = 0x00B7,	        // pager call
        DEV_RTC = 0x00B6,	        // Wall Chart
        DEV_HZ = 0x00B5,	        // fire brigade relay
        DEV_ZR = 0x00B4,	        // mirror
        DEV_MONITOR = 0x00B3,       // display device
        DEV_DISPLAY = 0x00B2,       // display Device (LCD).
        DEV_RAUCH = 0x00B1,	        // smoke        

        DEV_FBFTAST = 0x00B0,	    // keypad
        DEV_COM_EDP = 0x00AF,		// COM-EDP
        DEV_PRLTG = 0x00AE,         // forwarding
        DEV_REV = 0x00AD,           // functional store with dial
        DEV_BMZ = 0x00AC,           // fire panel
        DEV_AK_DBM = 0x00AB,        // control unit with protocol
        DEV_RS232 = 0x00AA,	        // two-way service interface
        DEV_NETZ_ESSER = 0x00A9,    // power supply unit ESSER
        DEV_UE_ESSER = 0x00A8,	    // monitoring unit ESSER
        DEV_UE_NF = 0x00A7,	        // monitor without power failure

        DEV_IBUS = 0x00A6,          // I-BUS
        DEV_MBUS = 0x00A5,	        // M-BUS
        DEV_PBUS = 0x00A4,	        // P-BUS

        DEV_MELDERBEREICH = 0xA3,   // Detector Area
        DEV_SIEMENS_GRP = 0x00A2,   // Siemens Group
        DEV_SIEMENS_SYS = 0x00A1,   // Siemens System

        DEV_ESPA = 0x00A0,          // ESPA 

        DEV_CPU = 0x009F,			// CPU
        DEV_BATTERY = 0x009E,		// Battery
        DEV_RELAY = 0x009D,			// Relay
        DEV_HARDWARE = 0x009C,		// Hardware
        DEV_SOFTWARE = 0x009B,		// Software
        DEV_ADC = 0x009A,			// Analog converter
        DEV_WEB = 0x0099,			// Webinterface
        DEV_TEL = 0x0098,			// Telephone alerting
        DEV_MODBUS = 0x0097,		// Modbus

        DEV_SST = 0x0096,			// SST (Brandschutz)

        /// <summary>
        /// Lowest value in the enum.
        /// </summary>
        DEV_NULL = 0x0095
    }
}
