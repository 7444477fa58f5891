/*
 * Declares P/Invoke entry points into the native libpsa66.dll, one static extern per export, bound
 * by method name. Calls take an integer handle from psa66_open_link. All but psa66_close_link and
 * the two GetLibInfo calls return an int status, which the shown callers test with
 * Psa66PrinterUtils.isSuccess. Strings go out as ANSI copies, which is the DllImport default, so
 * declarations with CharSet.Ansi marshal the same as those without it.
 */
using System.Runtime.InteropServices;

namespace com.telbeno.hardware.ticketprinter {
    /// <summary>
    /// Only declarations: nothing here checks handles or results, so each caller must test the
    /// returned status itself.
    /// </summary>
    public class Psa66Wrapper {
        /// <summary>
        /// The native side writes the link handle to piHandle. The finder keeps that handle only if
        /// isSuccess accepts the result.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66_open_link(string pInitString, out int piHandle);

        /// <summary>
        /// Returns nothing, so a failed close cannot be detected. The finder wraps it in a catch
        /// and resets its handle either way.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern void psa66_close_link(int iHandle);

        ///////////////////////
        /// LINE SIMPLE WRAPPERS

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_initialise(int iHandle);

        /// <summary>
        /// Command is passed as the underlying integer of the chosen Psa66Enums.DGT_PSA66_CMD
        /// value.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66line_cmd_simple(int iHandle, Psa66Enums.DGT_PSA66_CMD Command);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_cmd_print(int iHandle, string pText);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_cmd_scroll(int iHandle, byte uchDistance);

        /// <summary>
        /// pchBuffer is marshaled as a null-terminated ANSI copy, with ushBufferSize passed
        /// separately, so callers must keep the two consistent. applyLayout passes the string's
        /// character count.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66line_cmd_print_raw(int iHandle, string pchBuffer, ushort ushBufferSize);

        /// <summary>
        /// applyLayout calls this once after all layout lines are sent, and returns whether it
        /// succeeded.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66line_cmd_clear_errors(int iHandle);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_cmd_cut(int iHandle, Psa66Enums.DGT_PSA66_CUT Cut);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_cmd_print_bitstream(int iHandle, ushort ushXOffset, byte uchByteWidth, ushort ushHeight, string pGraphics);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_cmd_print_graphics(int iHandle, Psa66Enums.DGT_PSA66_COMPRESSION_MODE CompMode, Psa66Enums.DGT_PSA66_RESOLUTION vResolution, Psa66Enums.DGT_PSA66_RESOLUTION hResolution, byte uchDotWidth, ushort ushHeight, string pGraphics, uint uiGraphicsBufferLen);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_set_mode(int iHandle, Psa66Enums.DGT_PSA66_MODE Mode);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_font_attrib(int iHandle, Psa66Enums.DGT_PSA66_FNTATTR FntAttr, Psa66Enums.DGT_PSA66_STATE AttrState);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_font_pos(int iHandle, Psa66Enums.DGT_PSA66_FNT_POS FontPosition);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_v_tabs(int iHandle, string pchTabs);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_h_tabs(int iHandle, string pchTabs);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_page_len(int iHandle, Psa66Enums.DGT_PSA66_UNITS Units, ushort ushLength);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_units(int iHandle, Psa66Enums.DGT_PSA66_INCH_UNITS UnitsOfMeasure);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_margin(int iHandle, Psa66Enums.DGT_PSA66_MARGIN Margin, byte uchMarginSize);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_page_fmt(int iHandle, ushort ushTopMargin, ushort ushBottomMargin);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_position(int iHandle, Psa66Enums.DGT_PSA66_POSITION PosType, short shPosition);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_fixed_font(int iHandle, Psa66Enums.DGT_PSA66_FIXED_FNT FixedFont);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_line_space(int iHandle, Psa66Enums.DGT_PSA66_RESOLUTION Resolution, byte uchSpace);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_char_space(int iHandle, byte uchSpace);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_char_table(int iHandle, Psa66Enums.DGT_PSA66_CHAR_TABLE TableSel);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_table_assignment(int iHandle, byte uchSrcTable, Psa66Enums.DGT_PSA66_CHAR_TABLE DstTable);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_hmi(int iHandle, ushort ushHMIndex);

        /// <summary>
        /// Under the default character set, char parameters are marshaled as single ANSI bytes.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_font_size(int iHandle, char chPitch, short shPoint);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_font_type(int iHandle, char chFontID);

        [DllImport("libpsa66.dll")]
        public static extern int psa66line_conf_options(int iHandle, Psa66Enums.DGT_PSA66_OPTION Option, Psa66Enums.DGT_PSA66_STATE State);

        ////////////////////////
        /// SYSTEM SIMPLE WRAPPERS

        [DllImport("libpsa66.dll")]
        public static extern int psa66_set_ver_tag(int iHandle, Psa66Enums.DGT_PSA66_TAG VerTag);

        [DllImport("libpsa66.dll")]
        public static extern int psa66_set_line_mode(int iHandle);

        ///////////////////////////
        /// SYSTEM COMMAND WRAPPERS

        [DllImport("libpsa66.dll")]
        public static extern int psa66_req_status(int iHandle, ref Psa66Structs.DG_PSA66_STATUS pStatus);

        /// <summary>
        /// The caller allocates pBuffer and gives its size in uiBufferLen. [Out] copies the native
        /// writes back into the array, and puiDataRead reports how many bytes are valid.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66_req_inventory(int iHandle, [Out] byte[] pBuffer, uint uiBufferLen, out uint puiDataRead);

        /// <summary>
        /// Uses the same buffer contract as psa66_req_inventory.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66_req_template_list(int iHandle, [Out] byte[] pBuffer, uint uiBufferLen, out uint puiDataRead);

        /// <summary>
        /// pHData is passed by reference, so the native side writes the value directly into the
        /// caller's variable.
        /// </summary>
        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_req_head_wear(int iHandle, ref uint pHData);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_cmd_del_template(int iHandle, byte chTemplateID);

        /// <summary>
        /// DG_PSA66_TEMPLATE carries pRegionIDs as a raw IntPtr, which the marshaler passes
        /// unchanged. The caller must keep the region ID array allocated at that address for the
        /// call, with uiRegionsLen giving its length.
        /// </summary>
        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_cmd_define_template(int iHandle, ref Psa66Structs.DG_PSA66_TEMPLATE pTemplate);

        /// <summary>
        /// DG_PSA66_REGION uses explicit layout with Text, Line and Barcode all at offset 28. They
        /// share storage, so writing one overwrites the bytes of the others.
        /// </summary>
        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_cmd_define_region(int iHandle, ref Psa66Structs.DG_PSA66_REGION pRegion);

        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_del_region(int iHandle, byte chRegionID);

        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_flush(int iHandle, Psa66Enums.DGT_PSA66_BATCH Batch);

        /// <summary>
        /// DG_PSA66_BATCH_DESC passes pRegionsData as a raw pointer, with its count in
        /// uiRegionsNmb, so that memory must stay valid for the call.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_print_batch(int iHandle, ref Psa66Structs.DG_PSA66_BATCH_DESC pBatchDesc);

        /// <summary>
        /// pData is marshaled as a null-terminated ANSI copy while uiDataLen is passed on its own,
        /// so the device sees whatever length the caller states.
        /// </summary>
        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_cmd_upload_object(int iHandle, Psa66Enums.DGT_PSA66_OBJ_TYPE ObjType, uint uiID, string pData, uint uiDataLen);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_cmd_clear_errors(int iHandle);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_cmd_clear_pjam(int iHandle);

        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_beep(int iHandle, Psa66Enums.DGT_PSA66_STATE BState);

        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_cut(int iHandle, Psa66Enums.DGT_PSA66_CUT Cut);

        /// <summary>
        /// In DG_PSA66_FEED, Idx and Cont both start at offset 4 and share storage, so only one of
        /// them holds meaningful data in a given call.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_feed(int iHandle, ref Psa66Structs.DG_PSA66_FEED FeedParam);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_cmd_sleep(int iHandle, ushort ushSleepTime);

        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_flush_images(int iHandle);

        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_memo_settings(int iHandle);

        [DllImport("libpsa66.dll")]
        public static extern int psa66_cmd_reset(int iHandle);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_sleep_mode(int iHandle, Psa66Enums.DGT_PSA66_SLP_MODE SleepMode);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_darkness(int iHandle, byte chLevel);

        /// <summary>
        /// DG_PSA66_COMM_PARAMS places Interface at offset 0 and the serial settings at offset 4.
        /// </summary>
        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_protocol(int iHandle, ref Psa66Structs.DG_PSA66_COMM_PARAMS pCommParams);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_paper(int iHandle, ref Psa66Structs.DG_PSA66_PAPER_SPEC pPaperSpec);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_op_mode(int iHandle, Psa66Enums.DGT_PSA66_OP_MODE OpMode);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_ver_tag(int iHandle, string pOEMStr);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_power_limit(int iHandle, byte uchLimit);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_paper_loading(int iHandle, Psa66Enums.DGT_PSA66_STATE PLSetting);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_paper_jam(int iHandle, Psa66Enums.DGT_PSA66_PAPER_JAM PJSetting);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_mode(int iHandle, Psa66Enums.DGT_PSA66_MODE DefaultMode);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_cutter(int iHandle, ushort ushDistance);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_led(int iHandle, Psa66Enums.DGT_PSA66_STATE LEDState);

        [DllImport("libpsa66.dll", CharSet = CharSet.Ansi)]
        public static extern int psa66_conf_low_counter(int iHandle, byte uchCntValue);

        /// <summary>
        /// Fills a structure declared in billacceptor.DpxConstants and needs no link handle.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern void psa66_GetLibInfo(ref billacceptor.DpxConstants.DG_LIB_VERSION pLibInfo);
        /// <summary>
        /// Fills the same structure as psa66_GetLibInfo, but for an open link handle.
        /// </summary>
        [DllImport("libpsa66.dll")]
        public static extern void psa66_stream_GetLibInfo(int iHandle, ref billacceptor.DpxConstants.DG_LIB_VERSION pLibInfo);
    }
}
