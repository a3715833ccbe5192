/*
 * Static lookups keyed by a model code turn raw accelerometer configuration into numbers.
 * Get_AccRange turns a model and its full-scale setting into a range code that is unique across
 * all models. Get_AccSensThres then takes that range code with the same model and returns a
 * threshold, so the two must be called in that order with matching models. Get_AccODRfreq formats
 * the rate register byte as two hex digits and passes it to F_Read_Function, which expands it to
 * an eight-character bit string and hides the bits that don't matter; the result is then matched
 * against per-model patterns. Check_Val_Char guards that expansion by accepting only hexadecimal
 * digits, and no member reads or writes any shared state.
 */
using System;

namespace HDDFreeFallProtection
{
    /// <summary>
    /// All members are constants or static methods, so the class keeps no state between calls.
    /// </summary>
    class SensorsConstants
    {
        /// <summary>
        /// Model codes that select the branch in each lookup method; pass the same code to
        /// Get_AccRange, Get_AccSensThres and Get_AccODRfreq for one sensor.
        /// </summary>
        public const int ST_SENSOR_ACCEL_MODEL_LIS302DL = 0x01;
        public const int ST_SENSOR_ACCEL_MODEL_LIS3DH = 0x02;
        public const int ST_SENSOR_ACCEL_MODEL_LNG3DM = 0x03;
        public const int ST_SENSOR_ACCEL_MODEL_LIS331DLM = 0x04;
        public const int ST_SENSOR_ACCEL_MODEL_LIS2DH = 0x05;
        public const int ST_SENSOR_ACCEL_MODEL_LIS3DE = 0x06;
        public const int ST_SENSOR_ACCEL_MODEL_LIS2HH = 0x07;
        /// <summary>
        /// LIS2HH and K2HH share 0x07, so every switch on the model treats a K2HH exactly as a
        /// LIS2HH; C# rejects duplicate case labels, so a separate K2HH case cannot be added to
        /// those switches.
        /// </summary>
        public const int ST_SENSOR_ACCEL_MODEL_K2HH = 0x07;
        public const int ST_SENSOR_ACCEL_MODEL_LNG2DM = 0x09;
        /// <summary>
        /// LNG2DM and LIS2DE12 likewise share 0x09, so a LIS2DE12 takes the LNG2DM branch
        /// everywhere.
        /// </summary>
        public const int ST_SENSOR_ACCEL_MODEL_LIS2DE12 = 0x09;
        /// <summary>
        /// Full-scale setting values restart at 0x00 for every model, so a setting alone does not
        /// identify a range and must be paired with the model code.
        /// </summary>
        public const int LIS302DL_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int LIS302DL_ACCEL_PLUS_MINUS_8G = 0x01;
        public const int LIS3DH_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int LIS3DH_ACCEL_PLUS_MINUS_4G = 0x01;
        public const int LIS3DH_ACCEL_PLUS_MINUS_8G = 0x02;
        public const int LIS3DH_ACCEL_PLUS_MINUS_16G = 0x03;
        public const int LNG3DM_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int LNG3DM_ACCEL_PLUS_MINUS_4G = 0x01;
        public const int LNG3DM_ACCEL_PLUS_MINUS_8G = 0x02;
        public const int LNG3DM_ACCEL_PLUS_MINUS_16G = 0x03;
        public const int LIS331DLM_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int LIS331DLM_ACCEL_PLUS_MINUS_4G = 0x01;
        public const int LIS331DLM_ACCEL_PLUS_MINUS_8G = 0x02;
        public const int LIS2DH_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int LIS2DH_ACCEL_PLUS_MINUS_4G = 0x01;
        public const int LIS2DH_ACCEL_PLUS_MINUS_8G = 0x02;
        public const int LIS2DH_ACCEL_PLUS_MINUS_16G = 0x03;
        public const int LIS3DE_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int LIS3DE_ACCEL_PLUS_MINUS_4G = 0x01;
        public const int LIS3DE_ACCEL_PLUS_MINUS_8G = 0x02;
        public const int LIS3DE_ACCEL_PLUS_MINUS_16G = 0x03;
        public const int LIS2HH_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int LIS2HH_ACCEL_PLUS_MINUS_4G = 0x01;
        public const int LIS2HH_ACCEL_PLUS_MINUS_8G = 0x02;
        public const int K2HH_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int K2HH_ACCEL_PLUS_MINUS_4G = 0x01;
        public const int K2HH_ACCEL_PLUS_MINUS_8G = 0x02;
        public const int LNG2DM_ACCEL_PLUS_MINUS_2G = 0x00;
        public const int LNG2DM_ACCEL_PLUS_MINUS_4G = 0x01;
        public const int LNG2DM_ACCEL_PLUS_MINUS_8G = 0x02;
        public const int LNG2DM_ACCEL_PLUS_MINUS_16G = 0x03;


        /// <summary>
        /// Returns a range code numbered consecutively across models, so each model and setting
        /// pair gets its own number: LIS302DL 1-2, LIS3DH 3-6, LNG3DM 7-10, LIS331DLM 11-13, LIS2DH
        /// 14-17, LIS3DE 18-21, LIS2HH 22-24 and LNG2DM 25-28. For example, model 0x02 with setting
        /// 0x02 gives 5. An unknown model returns 0 and a known model with an unlisted setting
        /// returns -3, so the two failures can be told apart; Get_AccSensThres accepts neither.
        /// </summary>
        public static int Get_AccRange(int AccModel, int FullscaleSetting)
        {
            int ret = 0;
            switch (AccModel)
            {
                /****  LIS302DL ****/
                case ST_SENSOR_ACCEL_MODEL_LIS302DL:
                    // LIS302DL lists only two settings, so 0x02 and 0x03 fall to the default.
                    switch (FullscaleSetting)
                    {
                        case LIS302DL_ACCEL_PLUS_MINUS_2G:
                            ret = 1;
                            break;
                        case LIS302DL_ACCEL_PLUS_MINUS_8G:
                            ret = 2;
                            break;
                        default:
                            // -3 marks a setting this model does not list; every model's inner
                            // default uses the same value.
                            ret = -3;
                            break;
                    }
                    break;
                /****  LIS3DH  ****/
                case ST_SENSOR_ACCEL_MODEL_LIS3DH:
                    switch (FullscaleSetting)
                    {
                        case LIS3DH_ACCEL_PLUS_MINUS_2G:
                            ret = 3;
                            break;
                        case LIS3DH_ACCEL_PLUS_MINUS_4G:
                            ret = 4;
                            break;
                        case LIS3DH_ACCEL_PLUS_MINUS_8G:
                            ret = 5;
                            break;
                        case LIS3DH_ACCEL_PLUS_MINUS_16G:
                            ret = 6;
                            break;
                        default:
                            ret = -3;
                            break;
                    }
                    break;

                /****  LNG3DM ****/
                case ST_SENSOR_ACCEL_MODEL_LNG3DM:
                    switch (FullscaleSetting)
                    {
                        case LNG3DM_ACCEL_PLUS_MINUS_2G:
                            ret = 7;
                            break;
                        case LNG3DM_ACCEL_PLUS_MINUS_4G:
                            ret = 8;
                            break;
                        case LNG3DM_ACCEL_PLUS_MINUS_8G:
                            ret = 9;
                            break;
                        case LNG3DM_ACCEL_PLUS_MINUS_16G:
                            ret = 10;
                            break;
                        default:
                            ret = -3;
                            break;
                    }
                    break;

                /****  LIS331DLM ****/
                case ST_SENSOR_ACCEL_MODEL_LIS331DLM:
                    // LIS331DLM lists settings only up to 8g, so setting 0x03, which other models
                    // accept, returns -3 here.
                    switch (FullscaleSetting)
                    {
                        case LIS331DLM_ACCEL_PLUS_MINUS_2G:
                            ret = 11;
                            break;
                        case LIS331DLM_ACCEL_PLUS_MINUS_4G:
                            ret = 12;
                            break;
                        case LIS331DLM_ACCEL_PLUS_MINUS_8G:
                            ret = 13;
                            break;
                        default:
                            ret = -3;
                            break;
                    }
                    break;

                /****  LIS2DH  ****/
                case ST_SENSOR_ACCEL_MODEL_LIS2DH:
                    switch (FullscaleSetting)
                    {
                        case LIS2DH_ACCEL_PLUS_MINUS_2G:
                            ret = 14;
                            break;
                        case LIS2DH_ACCEL_PLUS_MINUS_4G:
                            ret = 15;
                            break;
                        case LIS2DH_ACCEL_PLUS_MINUS_8G:
                            ret = 16;
                            break;
                        case LIS2DH_ACCEL_PLUS_MINUS_16G:
                            ret = 17;
                            break;
                        default:
                            ret = -3;
                            break;
                    }
                    break;

                /****  LIS3DE  ****/
                case ST_SENSOR_ACCEL_MODEL_LIS3DE:
                    switch (FullscaleSetting)
                    {
                        case LIS3DE_ACCEL_PLUS_MINUS_2G:
                            ret = 18;
                            break;
                        case LIS3DE_ACCEL_PLUS_MINUS_4G:
                            ret = 19;
                            break;
                        case LIS3DE_ACCEL_PLUS_MINUS_8G:
                            ret = 20;
                            break;
                        case LIS3DE_ACCEL_PLUS_MINUS_16G:
                            ret = 21;
                            break;
                        default:
                            ret = -3;
                            break;
                    }
                    break;

                /****  LIS2HH :: K2HH()  ****/
                case ST_SENSOR_ACCEL_MODEL_LIS2HH:
                    // Also reached for K2HH, which has the same model code; only three settings
                    // are listed, so 0x03 gives -3.
                    switch (FullscaleSetting)
                    {
                        case LIS2HH_ACCEL_PLUS_MINUS_2G:
                            ret = 22;
                            break;
                        case LIS2HH_ACCEL_PLUS_MINUS_4G:
                            ret = 23;
                            break;
                        case LIS2HH_ACCEL_PLUS_MINUS_8G:
                            ret = 24;
                            break;
                        default:
                            ret = -3;
                            break;
                    }
                    break;

                /****  LNG2DM ****/
                case ST_SENSOR_ACCEL_MODEL_LNG2DM:
                    // Also reached for LIS2DE12, which shares code 0x09.
                    switch (FullscaleSetting)
                    {
                        case LNG2DM_ACCEL_PLUS_MINUS_2G:
                            ret = 25;
                            break;
                        case LNG2DM_ACCEL_PLUS_MINUS_4G:
                            ret = 26;
                            break;
                        case LNG2DM_ACCEL_PLUS_MINUS_8G:
                            ret = 27;
                            break;
                        case LNG2DM_ACCEL_PLUS_MINUS_16G:
                            ret = 28;
                            break;
                        default:
                            ret = -3;
                            break;
                    }
                    break;

                // Any model code outside the listed ones, such as 0 or 0x08, returns 0 here rather
                // than -3.
                default:
                    ret = 0;
                    break;
            }//fine case1
            return ret;
        }//Get_AccRange



        /// <summary>
        /// Returns the detection threshold for a model and a range code from Get_AccRange, not the
        /// raw full-scale setting. Both arguments must agree, because each model branch recognises
        /// only its own block of range codes: LIS3DH with code 5 gives 62.5, while LIS3DH with code
        /// 14 gives -1. The result is also -1 for an unknown model and for the 0 and -3 codes that
        /// Get_AccRange returns on failure.
        /// </summary>
        public static double Get_AccSensThres(int ModelACC, int RangeACC)
        {
            double ret = -1;

            switch (ModelACC)
            {
                case ST_SENSOR_ACCEL_MODEL_LIS302DL: //ACC LIS302DL
                    // Each branch compares against the exact codes that Get_AccRange assigns to
                    // that model, so renumbering one method means renumbering the other in step.
                    if (RangeACC == 1) //2g
                    {  //LIS302DL 2g
                        ret = 17.96875;
                    }
                    else if (RangeACC == 2) //8g
                    {  //LIS302DL 8g
                        ret = 71.875;
                    }
                    break;

                case ST_SENSOR_ACCEL_MODEL_LIS3DH:  //ACC LIS3DH
                    if (RangeACC == 3) //2g
                    {  //LIS3DH 2g
                        ret = 15.625;
                    }
                    else if (RangeACC == 4) //4g
                    {  //LIS3DH 4g
                        ret = 31.25;
                    }
                    else if (RangeACC == 5) //8g
                    {  //LIS3DH 8g
                        ret = 62.5;
                    }
                    else if (RangeACC == 6) //16g
                    {  //LIS3DH 16g
                        // The 2g to 8g values double at each step, but the 16g value is 192 rather
                        // than twice 62.5.
                        ret = 192;
                    }
                    break;

                case ST_SENSOR_ACCEL_MODEL_LNG3DM: //ACC LNG3DM
                    if (RangeACC == 7) //2g
                    {  //LNG3DM 2g
                       ret = 16;
                    }
                    else if (RangeACC == 8) //4g
                    {  //LNG3DM 4g
                       ret = 32;
                    }
                    else if (RangeACC == 9) //8g
                    {  //LNG3DM 8g
                       ret = 64;
                    }
                    else if (RangeACC == 10) //16g
                    {  //LNG3DM 16g
                        ret = 192;
                    }
                    break;

                case ST_SENSOR_ACCEL_MODEL_LIS331DLM: //ACC LIS331DLM
                    if (RangeACC == 11) //2g
                    {  //LIS331DLM 2g
                       ret = 15.625;
                    }
                    else if (RangeACC == 12) //4g
                    {  //LIS331DLM 4g
                       ret = 31.25;
                    }
                    else if (RangeACC == 13) //8g
                    {  //LIS331DLM 8g
                       ret = 62.5;
                    }
                    break;

                case ST_SENSOR_ACCEL_MODEL_LIS2DH: //ACC LIS2DH
                    if (RangeACC == 14) //2g
                    {  //LIS2DH 2g
                        ret = 15.625;
                    }
                    else if (RangeACC == 15) //4g
                    {  //LIS2DH 4g
                        ret = 31.25;
                    }
                    else if (RangeACC == 16) //8g
                    {  //LIS2DH 8g
                        ret = 62.5;
                    }
                    else if (RangeACC == 17) //16g
                    {  //LIS2DH 16g
                        ret = 192;
                    }
                    break;

                case ST_SENSOR_ACCEL_MODEL_LIS3DE: //ACC LIS3DE
                    if (RangeACC == 18) //2g
                    {  //LIS3DE 2g
                       ret = 15.625;
                    }
                    else if (RangeACC == 19) //4g
                    {  //LIS3DE 4g
                       ret = 31.25;
                    }
                    else if (RangeACC == 20) //8g
                    {  //LIS3DE 8g
                       ret = 62.5;
                    }
                    else if (RangeACC == 21) //16g
                    {  //LIS3DE 16g
                       // The LIS3DE 16g threshold is 187.5, unlike the 192 of LIS3DH and LIS2DH;
                       // LNG2DM uses the same 187.5.
                       ret = 187.5;
                    }
                    break;

                // Also reached for K2HH; each LIS2HH threshold is half the LIS3DH value at the
                // same full scale, e.g. 7.8125 against 15.625 at 2g.
                case ST_SENSOR_ACCEL_MODEL_LIS2HH://  //ACC LIS2HH / ####K2HH####
                    if (RangeACC == 22) //2g
                    {  //LIS2HH 2g
                       ret = 7.8125;
                    }
                    else if (RangeACC == 23) //4g
                    {  //LIS2HH 4g
                       ret = 15.625;
                    }
                    else if (RangeACC == 24) //8g
                    {  //LIS2HH 8g
                       ret = 31.25;
                    }
                    break;

                case ST_SENSOR_ACCEL_MODEL_LNG2DM: //ACC LNG2DM
                    if (RangeACC == 25) //2g
                    {  //LNG2DM 2g
                       ret = 15.625;
                    }
                    else if (RangeACC == 26) //4g
                    {  //LNG2DM 4g
                       ret = 31.25;
                    }
                    else if (RangeACC == 27) //8g
                    {  //LNG2DM 8g
                       ret = 62.5;
                    }
                    else if (RangeACC == 28) //16g
                    {  //LNG2DM 16g
                       ret = 187.5;
                    }
                    break;
                default:
                    break;

            }
            // -1 survives only when no model branch or range code matched.
            return ret;
        }//Get_AccSensThres


        /// <summary>
        /// Returns the output data rate in Hz decoded from the rate register value OdrACC for the
        /// given model. The value becomes a two-digit hex string, and F_Read_Function reduces it to
        /// an eight-character pattern that shows the selected bits as '0' or '1' and the rest as
        /// 'x', so the case labels read like the register layout. The result is 0 for power-down,
        /// for unknown models and for bit patterns the tables do not list. Values above 0xFF or
        /// below zero give more than two hex digits and an empty pattern, so they also return 0.
        /// </summary>
        public static double Get_AccODRfreq(int ModelACC, int OdrACC)
        {
            // 0 is returned whenever no case matches, so it serves as both the power-down rate and
            // the unknown result.
            double ret = 0;
            string ByteHex = "";
            string modevar0 = "";
            string modevar1 = "";
            // "X" gives uppercase hex without padding: 0x5 becomes "5" and 0x57 becomes "57". The
            // next step pads single digits because F_Read_Function rejects anything that is not
            // exactly two characters.
            ByteHex = OdrACC.ToString("X");
            if (ByteHex.Length == 1)
            {
                ByteHex = "0" + ByteHex;
            }
            switch (ModelACC)
            {
                case SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS302DL: //ACC LIS302DL
                    // Only bit 7 matters here: 0x80 reads "1xxxxxxx" and gives 400, while 0x07
                    // reads "0xxxxxxx" and gives 100.
                    modevar1 = F_Read_Function(ByteHex, "1xxxxxxx");
                    switch (modevar1)
                    {
                        case "0xxxxxxx": //100 Hz
                            ret = 100;
                            break;
                        case "1xxxxxxx": //400 Hz
                            ret = 400;
                            break;
                        default:
                            break;
                    }
                    break;

                // These four models share one decoding: bits 7-4 select the rate, and bit 3 picks
                // between two tables that differ only above 400 Hz.
                case ST_SENSOR_ACCEL_MODEL_LIS3DH:  //ACC LIS3DH
                case ST_SENSOR_ACCEL_MODEL_LIS2DH: //ACC LIS2DH
                case ST_SENSOR_ACCEL_MODEL_LIS3DE: //ACC LIS3DE
                case ST_SENSOR_ACCEL_MODEL_LNG2DM: //ACC LNG2DM
                    // With OdrACC 0x57 the binary is 01010111, so bit 3 alone gives "xxxx0xxx" and
                    // bits 7-4 give "0101xxxx", which the first table maps to 100.
                    modevar0 = F_Read_Function(ByteHex, "xxxx1xxx");
                    modevar1 = F_Read_Function(ByteHex, "1111xxxx");
                    // With bit 3 clear, 1000 matches nothing and leaves 0, while 1001 gives 1250;
                    // patterns 1010 to 1111 return 0 in both tables.
                    if (modevar0 == "xxxx0xxx")
                    {
                        switch (modevar1)
                        {
                            case "0000xxxx": //power-down
                                ret = 0;
                                break;
                            case "0001xxxx": //1 Hz
                                ret = 1;
                                break;
                            case "0010xxxx": //10 Hz
                                ret = 10;
                                break;
                            case "0011xxxx": //25 Hz
                               ret = 25;
                                break;
                            case "0100xxxx": //50 Hz
                                ret = 50;
                                break;
                            case "0101xxxx": //100 Hz
                                ret = 100;
                                break;
                            case "0110xxxx": //200 Hz
                                ret = 200;
                                break;
                            case "0111xxxx": //400 Hz
                                ret = 400;
                                break;
                            case "1001xxxx": //1250 Hz
                                ret = 1250;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // With bit 3 set, 1000 gives 1600 and 1001 gives 5000.
                        switch (modevar1)
                        {
                            case "0000xxxx": //power-down
                                ret = 0;
                                break;
                            case "0001xxxx": //1 Hz
                                ret = 1;
                                break;
                            case "0010xxxx": //10 Hz
                                ret = 10;
                                break;
                            case "0011xxxx": //25 Hz
                                ret = 25;
                                break;
                            case "0100xxxx": //50 Hz
                                ret = 50;
                                break;
                            case "0101xxxx": //100 Hz
                                ret = 100;
                                break;
                            case "0110xxxx": //200 Hz
                                ret = 200;
                                break;
                            case "0111xxxx": //400 Hz
                                ret = 400;
                                break;
                            case "1000xxxx": //1600 Hz
                                ret = 1600;
                                break;
                            case "1001xxxx": //5000 Hz
                                ret = 5000;
                                break;
                            default:
                                break;
                        }
                    }
                    break;

                // Same bit layout as the group above, but a rate is decoded only when bit 3 is
                // set; otherwise the result stays 0 whatever bits 7-4 hold. For example, 0x57
                // gives 0 here while 0x5F (01011111) gives 100.
                case ST_SENSOR_ACCEL_MODEL_LNG3DM: //ACC LNG3DM
                    modevar0 = F_Read_Function(ByteHex, "xxxx1xxx");
                    modevar1 = F_Read_Function(ByteHex, "1111xxxx");
                    if (modevar0 == "xxxx1xxx")
                    {
                        switch (modevar1)
                        {
                            case "0000xxxx": //power-down
                                ret = 0;
                                break;
                            case "0001xxxx": //1 Hz
                                ret = 1;
                                break;
                            case "0010xxxx": //10 Hz
                                ret = 10;
                                break;
                            case "0011xxxx": //25 Hz
                                ret = 25;
                                break;
                            case "0100xxxx": //50 Hz
                                ret = 50;
                                break;
                            case "0101xxxx": //100 Hz
                                ret = 100;
                                break;
                            case "0110xxxx": //200 Hz
                                ret = 200;
                                break;
                            case "0111xxxx": //400 Hz
                                ret = 400;
                                break;
                            case "1000xxxx": //1620 Hz
                                ret = 1620;
                                break;
                            case "1001xxxx": //5376 Hz
                                ret = 5376;
                                break;
                            default:
                                break;
                        }
                    }
                    break;

                case ST_SENSOR_ACCEL_MODEL_LIS331DLM: //ACC LIS331DLM
                    // Bits 7-5 pick the mode and bits 4-3 pick the rate within it; mode "000" is
                    // power-down, and "111" matches no branch below, so it also returns 0.
                    modevar0 = F_Read_Function(ByteHex, "111xxxxx");
                    modevar1 = F_Read_Function(ByteHex, "xxx11xxx");
                    if (modevar0 == "000xxxxx")
                    {  //power-down
                        ret = 0;
                    }
                    else
                    {
                        // Only mode 001 consults bits 4-3; modes 010 to 110 give fixed rates from
                        // 0.5 to 10 whatever bits 4-3 hold. Example: 0x38 is 00111000, which gives
                        // "001xxxxx" and "xxx11xxx" and hence 1000.
                        if (modevar0 == "001xxxxx")
                        {
                            switch (modevar1)
                            {
                                case "xxx00xxx": //50 Hz
                                    ret = 50;
                                    break;
                                case "xxx01xxx": //100 Hz
                                    ret = 100;
                                    break;
                                case "xxx10xxx": //400 Hz
                                    ret = 400;
                                    break;
                                case "xxx11xxx": //1000 Hz
                                    ret = 1000;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (modevar0 == "010xxxxx") //0.5 Hz
                        {
                            ret = 0.5;
                        }
                        else if (modevar0 == "011xxxxx") //1 Hz
                        {
                            ret = 1;
                        }
                        else if (modevar0 == "100xxxxx") //2 Hz
                        {
                            ret = 2;
                        }
                        else if (modevar0 == "101xxxxx") //5 Hz
                        {
                            ret = 5;
                        }
                        else if (modevar0 == "110xxxxx") //10 Hz
                        {
                            ret = 10;
                        }
                    }
                    break;

                case ST_SENSOR_ACCEL_MODEL_LIS2HH://  //ACC LIS2HH / ####K2HH####
                    // Bits 6-4 select the rate, and bit 7 and bits 3-0 are ignored; 0x3F is
                    // 00111111, which reads "x011xxxx" and gives 100. K2HH also lands here because
                    // it shares the model code.
                    modevar1 = F_Read_Function(ByteHex, "x111xxxx");
                    if (modevar1 == "x000xxxx")
                    {
                        ret = 0; //power-down
                    }
                    else
                    {
                        switch (modevar1)
                        {
                            case "x001xxxx": //10 Hz
                                ret = 10;
                                break;
                            case "x010xxxx": //50 Hz
                                ret = 50;
                                break;
                            case "x011xxxx": //100 Hz
                                ret = 100;
                                break;
                            case "x100xxxx": //200 Hz
                                ret = 200;
                                break;
                            case "x101xxxx": //400 Hz
                                ret = 400;
                                break;
                            case "x110xxxx": //800 Hz
                                ret = 800;
                                break;
                            // Pattern "x111xxxx" has no entry and leaves ret at 0.
                            default:
                                break;
                        }
                    }
                    break;

                default:
                    break;

            }

            return ret;
        }



        /// <summary>
        /// Converts a two-character hex string into an eight-bit binary string and keeps only the
        /// bits that MaskReg selects. Where the mask holds 'x', the output holds 'x'; any other
        /// mask character lets the bit through, so the '1' characters in a mask mean "show this
        /// bit", not a value to compare. Returns an empty string unless Valore is exactly two hex
        /// digits, and an empty string matches no caller's pattern. MaskReg must have at least
        /// eight characters.
        /// </summary>
        public static string F_Read_Function(string Valore, string MaskReg)
        {
            string binary;
            string masked = "";
            char[] binaryChars, maskChars;
            char[] maskedChars = new char[8];
            bool isHex = false;

            // A Valore of any other length leaves isHex false, so the method returns "" without
            // parsing; Valore must not be null, because Length is read directly.
            if (Valore.Length == 2)
            {
                char highDigit = Valore[0];
                char lowDigit = Valore[1];
                if (Check_Val_Char(highDigit) && Check_Val_Char(lowDigit))
                {
                    isHex = true;
                }
                else
                {
                    isHex = false;
                }
            }

            if (isHex)
            {
                // Base-2 conversion drops leading zeros, e.g. "05" becomes "101", so the string is
                // padded below.
                binary = Convert.ToString(Convert.ToInt32(Valore, 16), 2);

                // padding is computed before the loop because binary grows inside it: "101" gives
                // padding 5 and ends as "00000101". The hex check caps the value at 0xFF, so binary
                // never exceeds eight digits.
                int padding = 8 - binary.Length;
                if (binary.Length < 8)
                {
                    for (int i = 0; i < padding; i++)
                    {
                        binary = "0" + binary;
                    }
                }

                binaryChars = binary.ToCharArray();
                maskChars = MaskReg.ToCharArray();
                // Index 0 is bit 7 because the binary string is most-significant first, matching
                // how the patterns in Get_AccODRfreq are written.
                for (int i = 0; i < 8; i++)
                {
                    if (maskChars[i] == 'x')
                    {
                        maskedChars[i] = maskChars[i];
                    }
                    else
                    {
                        maskedChars[i] = binaryChars[i];
                    }
                }
                masked = new string(maskedChars);
            }
            return masked;
        }

        /// <summary>
        /// Returns true only for the ASCII ranges '0'-'9' (48-57), 'A'-'F' (65-70) and 'a'-'f'
        /// (97-102), so lowercase hex is accepted too, although Get_AccODRfreq always passes
        /// uppercase.
        /// </summary>
        public static bool Check_Val_Char(char Valore)
        {
            if ((Valore > 47 && Valore < 58) || (Valore > 64 && Valore < 71) || (Valore > 96 && Valore < 103))
            {
                return true;
            }
            return false;
        }

    }
}
