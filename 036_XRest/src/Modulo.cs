/*
 * Declares entry points into the native RioCom.dll so managed code can call its serial port, radio
 * terminal, TCP/IP, menu entry, modifier and menu tree functions, and defines a plain holder for
 * one tax result. Every extern returns a native int, and the meaning of those codes is decided
 * inside the DLL. None of these methods keeps state on the managed side. Any sequencing such as
 * opening or initialising before sending is enforced by the native library, not by this code.
 */
using System;
using System.Runtime.InteropServices;

namespace XRest
{
    /// <summary>
    /// Holds only static extern declarations. Each call goes straight through platform invoke with
    /// default marshaling. With no CharSet given, String arguments are passed as null-terminated
    /// ANSI copies, and int is passed as a 32-bit value.
    /// </summary>
    public class Module1
    {
        /// <summary>
        /// EntryPoint names are matched exactly, including case. Renaming the managed method is
        /// harmless, but changing an EntryPoint string makes the first call throw
        /// EntryPointNotFoundException.
        /// </summary>
        [DllImport("RioCom.dll", EntryPoint = "IO_Open")]
        public static extern int IO_Open(int Comport, int BaundRate);
        [DllImport("RioCom.dll", EntryPoint = "IO_close")]
        public static extern int IO_close(int Comport);
        [DllImport("RioCom.dll", EntryPoint = "IO_Write")]
        public static extern int IO_Write(int Comport, int NumeroBytes, String data);
        /// <summary>
        /// The data argument is a String with default marshaling, so it goes to the native side as
        /// an ANSI copy. NumeroBytes and Timeout are passed through unchanged as ints.
        /// </summary>
        [DllImport("RioCom.dll", EntryPoint = "IO_Read")]
        public static extern int IO_Read(int Comport, int NumeroBytes, String data, int Timeout);
        /// <summary>
        /// Five ints go across as plain values: the port number, a terminal range given by first
        /// and last, a licence number and an order value. The native side decides how they are
        /// checked.
        /// </summary>
        [DllImport("RioCom.dll", EntryPoint = "radio_init")]
        public static extern int radio_init(int com_no, int first_terminal, int last_terminal, int license_no, int order);
        [DllImport("RioCom.dll", EntryPoint = "radio_close")]
        public static extern int radio_close();
        [DllImport("RioCom.dll", EntryPoint = "radio_send")]
        public static extern int radio_send(int terminal, String Msg);
        [DllImport("RioCom.dll", EntryPoint = "radio_send_message")]
        public static extern int radio_send_message(int terminal, String Msg);
        [DllImport("RioCom.dll", EntryPoint = "radio_send_big_message")]
        public static extern int radio_send_big_message(int terminal, String Msg);
        [DllImport("RioCom.dll", EntryPoint = "radio_send_message_auto_run_menu")]
        public static extern int radio_send_message_auto_run_menu(int terminal, String Msg, int menuoption);
        [DllImport("RioCom.dll", EntryPoint = "radio_send_big_message_auto_run_menu")]
        public static extern int radio_send_big_message_auto_run_menu(int terminal, String Msg, int menuoption);
        [DllImport("RioCom.dll", EntryPoint = "radio_set_entry")]
        public static extern int radio_set_entry(int entry_no, String name);
        [DllImport("RioCom.dll", EntryPoint = "radio_upload_entry")]
        public static extern int radio_upload_entry(int first_entry, int last_entry);
        [DllImport("RioCom.dll", EntryPoint = "radio_set_baudrate")]
        public static extern int radio_set_baudrate(int BaudRate);
        [DllImport("RioCom.dll", EntryPoint = "radio_get_version")]
        public static extern int radio_get_version();

        [DllImport("RioCom.dll", EntryPoint = "radio_message_upload_plus")]
        public static extern int radio_message_upload_plus(int terminal);

        [DllImport("RioCom.dll", EntryPoint = "radio_message_clear_upload_plus")]
        public static extern int radio_message_clear_upload_plus(int terminal);

        [DllImport("RioCom.dll", EntryPoint = "radio_message_hardware_A")]
        public static extern int radio_message_hardware_A(int terminal, int valor);

        [DllImport("RioCom.dll", EntryPoint = "radio_message_hardware_B")]
        public static extern int radio_message_hardware_B(int terminal, int valor);

        [DllImport("RioCom.dll", EntryPoint = "radio_message_hardware_ABCDE")]
        public static extern int radio_message_hardware_ABCDE(int terminal, int valor1, int valor2, int valor3, int valor4, int valor5);

        /// <summary>
        /// The list calls pass table and place numbers by value. addr_plus and addr_qtds are ints
        /// handed to the native side as they are. The list4 variants add two ANSI strings, and
        /// list4_total adds a trailing int total.
        /// </summary>
        [DllImport("RioCom.dll", EntryPoint = "radio_send_list3")]
        public static extern int radio_send_list3(int terminal, int Pratos, int Mesa, int AuxData, int Lugar1, int Lugar2, int addr_plus, int addr_qtds);
        [DllImport("RioCom.dll", EntryPoint = "radio_send_list4")]
        public static extern int radio_send_list4(int terminal, int Pratos, int Mesa, int AuxData, int Lugar1, int Lugar2, int addr_plus, int addr_qtds, String st_mesa1, String st_mesa2);
        [DllImport("RioCom.dll", EntryPoint = "radio_send_list4_total")]
        public static extern int radio_send_list4_total(int terminal, int Pratos, int Mesa, int AuxData, int Lugar1, int Lugar2, int addr_plus, int addr_qtds, String st_mesa1, String st_mesa2, int total);

        /// <summary>
        /// Each ref int is passed as a pointer to a 4-byte integer, so whatever the native call
        /// writes into Funcao, terminal, Msg and the other ref fields is visible to the caller
        /// after return. The caller must supply initialised variables. addr_plus and addr_qtds are
        /// passed by value.
        /// </summary>
        [DllImport("RioCom.dll", EntryPoint = "radio_recv3")]
        public static extern int radio_recv3(ref int Funcao, ref int terminal, ref int Licenca, ref int Msg, ref int Pratos, ref int Mesa1, ref int Mesa2, ref int AuxData, ref int Lugar1, ref int Lugar2, int addr_plus, int addr_qtds);
        [DllImport("RioCom.dll", EntryPoint = "radio_recv4")]
        public static extern int radio_recv4(ref int Funcao, ref int terminal, ref int Licenca, ref int Msg, ref int Pratos, ref int Mesa1, ref int Mesa2, ref int AuxData, ref int Lugar1, ref int Lugar2, int addr_plus, int addr_qtds, String st_mesa1, String st_mesa2);
        [DllImport("RioCom.dll", EntryPoint = "radio_recv5")]
        public static extern int radio_recv5(ref int Funcao, ref int terminal, ref int Licenca, ref int Msg, ref int Pratos, ref int Mesa1, ref int Mesa2, ref int AuxData, ref int Lugar1, ref int Lugar2, int addr_plus, int addr_qtds, String st_mesa1, String st_mesa2);

        /// <summary>
        /// The IP address is sent as an ANSI null-terminated string, and the int result is returned
        /// unchanged.
        /// </summary>
        [DllImport("RioCom.dll", EntryPoint = "TCPIP_Start")]
        public static extern int TCPIP_Start(String IPAddress);

        [DllImport("RioCom.dll", EntryPoint = "TCPIP_AcceptTerminalId")]
        public static extern int TCPIP_AcceptTerminalId(String TerminalId);

        [DllImport("RioCom.dll", EntryPoint = "radio_set_modifier_entry")]
        public static extern int radio_set_modifier_entry(String name);

        [DllImport("RioCom.dll", EntryPoint = "radio_set_modifier_name")]
        public static extern int radio_set_modifier_name(String group_name);

        [DllImport("RioCom.dll", EntryPoint = "radio_set_modifier_start")]
        public static extern int radio_set_modifier_start(int first_complement_number);

        [DllImport("RioCom.dll", EntryPoint = "radio_set_modifier_end")]
        public static extern int radio_set_modifier_end();

        [DllImport("RioCom.dll", EntryPoint = "radio_set_entry_with_modifier")]
        public static extern int radio_set_entry_with_modifier(int entry_no, String name, String group_name, int group_type);

        [DllImport("RioCom.dll", EntryPoint = "radio_make_tree_cd_back")]
        public static extern int radio_make_tree_cd_back();

        [DllImport("RioCom.dll", EntryPoint = "radio_make_tree_entry")]
        public static extern int radio_make_tree_entry(int entry_number, String entry_name);

        [DllImport("RioCom.dll", EntryPoint = "radio_make_tree_cd")]
        public static extern int radio_make_tree_cd(String directory_name);

        [DllImport("RioCom.dll", EntryPoint = "radio_make_tree_mkdir")]
        public static extern int radio_make_tree_mkdir(String directory_name);

        [DllImport("RioCom.dll", EntryPoint = "radio_upload_tree")]
        public static extern int radio_upload_tree();

        /// <summary>
        /// Configuracoes is sent as an ANSI string next to an explicit size int. The native side
        /// may rely on size, so it should agree with the string length the caller means to send.
        /// </summary>
        [DllImport("RioCom.dll", EntryPoint = "radio_upload_tree2")]
        public static extern int radio_upload_tree2(String Configuracoes, int size, int RearrangeTree);

        [DllImport("RioCom.dll", EntryPoint = "radio_upload_tree_without_rearrange_entries")]
        public static extern int radio_upload_tree_without_rearrange_entries();

        [DllImport("RioCom.dll", EntryPoint = "radio_make_tree_modifier_entry")]
        public static extern int radio_make_tree_modifier_entry(int entry_number, String name);

        /// <summary>
        /// With no MarshalAs given, each Boolean is marshaled as a 4-byte Win32 BOOL: true becomes
        /// 1 and false becomes 0. A native signature that expects one byte would read these
        /// wrongly.
        /// </summary>
        [DllImport("RioCom.dll", EntryPoint = "radio_make_tree_modifier")]
        public static extern int radio_make_tree_modifier(String group_name, Boolean automatic, Boolean multiple_choice);
    }
    /// <summary>
    /// Plain data carrier with public fields and no behaviour or validation. A new instance starts
    /// with zero numbers and null strings until the caller fills them in.
    /// </summary>
    public class TaxResultBE
    {
        public int TaxId;
        /// <summary>
        /// The monetary amounts use decimal, so base-10 values such as 0.1 are stored exactly and
        /// sums of tax values do not pick up binary floating-point drift.
        /// </summary>
        public decimal TaxValue;
        public decimal TotalTaxes;
        public String TaxDescription;
        public String TaxDocDescription;
        public String TaxType;
        public decimal TaxIncidence;

    }
}
