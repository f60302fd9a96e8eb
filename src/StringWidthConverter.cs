/*
 * Converts a string between the half-width and full-width forms of ASCII digits, letters and
 * symbols, and of katakana, one UTF-16 unit at a time. ConvertString walks the input once. For
 * each character it first tries the half-to-full conversions whose flag is set in convertRule,
 * then the full-to-half conversions whose flag is clear, and it copies anything else unchanged.
 * Digits, letters and symbols shift by one fixed offset. Katakana go through two lookup methods,
 * and the half-to-full one may read ahead and consume a following sound mark. ConvertToFullWidth
 * and ConvertToHalfWidth apply the two fixed rule sets.
 */
using UnityEngine;
using System;

public class StringWidthConverter : MonoBehaviour
{

    // 全角と半角を変換するときの、コードポイントの差
    private const int ConvertionConstant = 0xFEE0;		// 65248=半角数字の開始コードポイントを、全角数字の開始コードポイントと合わせるための定数

    //	全角・半角判定用の数字
    private const int HALF_NUM_MIN_INDEX = 0x30;		// 48 // 半角数字0
    /// <summary>
    /// FULL_NUM_MIN_INDEX minus HALF_NUM_MIN_INDEX is 0xFEE0, the same offset as for letters and
    /// symbols, so one constant serves all of them.
    /// </summary>
    private const int FULL_NUM_MIN_INDEX = 0xFF10;		// 65296 // 全角数字0

    //	半角判定用・全角英字判定用の数字
    private const int FULL_AB_L_MIN_INDEX = 0xFF21;		// 65313 // 全角英大文字A
    private const int FULL_AB_L_MAX_INDEX = 0xFF3A;		// 65338 // 全角英大文字Z
    /// <summary>
    /// Each full-width bound equals its half-width bound plus ConvertionConstant, for example 0x41
    /// + 0xFEE0 = 0xFF21 and 0x5A + 0xFEE0 = 0xFF3A. The shift in ConvertString relies on the
    /// ranges lining up this way.
    /// </summary>
    private const int HALF_AB_L_MIN_INDEX = 0x41;		// 65 // 半角英大文字A
    private const int HALF_AB_L_MAX_INDEX = 0x5A;		// 90 // 半角英大文字Z

    //	半角判定用・全角英字判定用の数字
    private const int FULL_AB_S_MIN_INDEX = 0xFF41;		// 65345 // 全角英小文字a
    private const int FULL_AB_S_MAX_INDEX = 0xFF5A;		// 65370 // 全角英小文字z
    private const int HALF_AB_S_MIN_INDEX = 0x61;		// 97 // 半角英小文字a
    private const int HALF_AB_S_MAX_INDEX = 0x7A;		// 122 // 半角英小文字z

    //	半角判定用・全角カナ判定用の数字
    private const int FULL_KANA_MIN_INDEX = 0x30A1;		// 12449 // 全角カナァ
    /// <summary>
    /// 0x30A1 to 0x30F6 bounds the full-width katakana test in ConvertString. 0x30FC lies outside
    /// this range and is tested separately there.
    /// </summary>
    private const int FULL_KANA_MAX_INDEX = 0x30F6;		// 12534 // 全角カナヶ
    /// <summary>
    /// The half-width range stops at 0xFF9D, so the two sound marks 0xFF9E and 0xFF9F are not in
    /// it. They are only read as the character after a kana, and a mark on its own falls through
    /// every test and is copied unchanged.
    /// </summary>
    private const int HALF_KANA_MIN_INDEX = 0xFF66;		// 65382 // 半角カナｦ
    private const int HALF_KANA_MAX_INDEX = 0xFF9D;		// 65437 // 半角カナﾝ(ﾞ ﾟ除く)

    //	半角判定用・全角記号判定用の数字
    //（全角記号のコードポイントには、間に半角記号入っているところがあるので）
    private const int FULL_KIGOU1_MIN_INDEX = 0xFF01;	// 65281 // 全!(ﾞ ﾟ除く)
    private const int FULL_KIGOU1_MAX_INDEX = 0xFF0F;	// 65295 // 全／
    /// <summary>
    /// Together, the four symbol ranges cover every ASCII character from 0x21 to 0x7E that is not a
    /// digit or letter. The space 0x20 is in none of them and is never converted.
    /// </summary>
    private const int HALF_KIGOU1_MIN_INDEX = 0x21;		// 33 // 半!(ﾞ ﾟ除く)
    private const int HALF_KIGOU1_MAX_INDEX = 0x2F;		// 47 // 半／
    private const int FULL_KIGOU2_MIN_INDEX = 0xFF1A;	// 65306 // 全:(ﾞ ﾟ除く)
    private const int FULL_KIGOU2_MAX_INDEX = 0xFF20;	// 65312 // 全＠
    private const int HALF_KIGOU2_MIN_INDEX = 0x3A;		// 58 // 半:(ﾞ ﾟ除く)
    private const int HALF_KIGOU2_MAX_INDEX = 0x40;		// 64 // 半＠
    private const int FULL_KIGOU3_MIN_INDEX = 0xFF3B;	// 65339 // 全[(ﾞ ﾟ除く)
    private const int FULL_KIGOU3_MAX_INDEX = 0xFF40;	// 65344 // 全｀
    private const int HALF_KIGOU3_MIN_INDEX = 0x5B;		// 91 // 半[(ﾞ ﾟ除く)
    private const int HALF_KIGOU3_MAX_INDEX = 0x60;		// 96 // 半｀
    private const int FULL_KIGOU4_MIN_INDEX = 0xFF5B;	// 65371 // 全｛(ﾞ ﾟ除く)
    private const int FULL_KIGOU4_MAX_INDEX = 0xFF5E;	// 65374 // 全～
    private const int HALF_KIGOU4_MIN_INDEX = 0x7B;		// 123 // 半｛(ﾞ ﾟ除く)
    private const int HALF_KIGOU4_MAX_INDEX = 0x7E;		// 126 // 半～

    /// <summary>
    /// Distinct bit flags combined with |, so all five together make 31. A set bit converts that
    /// kind of character to full width, and a clear bit converts it to half width.
    /// </summary>
    public const int NUM_TO_FULL = 1;
    public const int AB_L_TO_FULL = 2;
    public const int AB_S_TO_FULL = 4;
    public const int KANA_TO_FULL = 8;
    public const int KIGOU_TO_FULL = 16;

    /**
     * NUM_TO_FULL / AB_L_TO_FULL / AB_S_TO_FULL / KANA_TO_FULL / KIGOU_TO_FULLの組合せを指定します。
     * （指定した種類の文字は全角に、指定しない種類の文字は半角に変換する。
     *  例えば、KANA_TO_FULLを加えると、
     *    半角カタカナ -> 全角カタカナで変換となり、
     *    全角カタカナは変わらない。
     *  また、NUM_TO_FULLを加えないと、
     *   数字は全部半角になる。
     *   ）
     */
    public static string ConvertString(string orgStr, int convertRule) {

        // Starts as null and grows by concatenation, which treats null as empty. An empty orgStr
        // skips the loop and returns null, and a null orgStr throws at orgStr.Length.
        String retStr = null;
        // i advances here and also inside convertToFullWidthKana when a half-width kana is
        // followed by a sound mark, so one pass can consume two input characters. A surrogate pair
        // is seen as two units that match no range, so both are copied unchanged.
        for (int i = 0; i < orgStr.Length; i++) {
            // 文字列、１文字ずつ見ていく

            // 文字列から現在の文字を1文字取りだし、
            // その1文字取り出した文字に対して、整数値Index（コードポイント）を取得する
            int unicodeIndex = getUnicodeIndex (orgStr, i);

            //	１文字のindexが半角数字で、数字を全角にする場合
            if (HALF_NUM_MIN_INDEX <= unicodeIndex && unicodeIndex <= 0x39 && (convertRule & NUM_TO_FULL) == NUM_TO_FULL) {
                //	1文字取り出した１文字に、ConvertionConstant をプラスして、文字列に足す
                retStr = retStr + (char)(orgStr [i] + StringWidthConverter.ConvertionConstant);
                //	1文字のindexが半角英大文字A～Z
            } else if (HALF_AB_L_MIN_INDEX <= unicodeIndex && unicodeIndex <= HALF_AB_L_MAX_INDEX && (convertRule & AB_L_TO_FULL) == AB_L_TO_FULL) {
                //	1文字取り出した１文字に、ConvertionConstant をプラスして、文字列に足す
                //	（定数ConvertionConstant = 全角英大文字A - 半角英大文字A）
                //
                //	英数字の場合、半角英数ｰ全角英数変換の場合に限らず、
                //	「半角英数→全角英数」には、この処理で変換するのが正
                retStr = retStr + (char)(orgStr [i] + StringWidthConverter.ConvertionConstant);
                //	1文字のindexが半角英小文字a～z
            } else if (HALF_AB_S_MIN_INDEX <= unicodeIndex && unicodeIndex <= HALF_AB_S_MAX_INDEX && (convertRule & AB_S_TO_FULL) == AB_S_TO_FULL) {
                //	1文字取り出した１文字に、ConvertionConstant をプラスして、文字列に足す
                //	（定数ConvertionConstant = 全角英小文字a - 半角英小文字a）
                //
                //	英数字の場合、半角英数ｰ全角英数変換の場合に限らず、
                //	「半角英数→全角英数」には、この処理で変換するのが正
                retStr = retStr + (char)(orgStr [i] + StringWidthConverter.ConvertionConstant);
                //	1文字のindexが半角カナの場合
            } else if (HALF_KANA_MIN_INDEX <= unicodeIndex && unicodeIndex <= HALF_KANA_MAX_INDEX && (convertRule & KANA_TO_FULL) == KANA_TO_FULL) {
                //	1文字取り出した１文字の半角カナに対応する全角カナを返して、文字列に足す
                retStr = retStr + convertToFullWidthKana (orgStr, ref i);
            } else {
                //	1文字のindexが半角記号の場合
                if ((HALF_KIGOU1_MIN_INDEX <= unicodeIndex && unicodeIndex <= HALF_KIGOU1_MAX_INDEX)
                    || (HALF_KIGOU2_MIN_INDEX <= unicodeIndex && unicodeIndex <= HALF_KIGOU2_MAX_INDEX)
                    || (HALF_KIGOU3_MIN_INDEX <= unicodeIndex && unicodeIndex <= HALF_KIGOU3_MAX_INDEX)
                    || (HALF_KIGOU4_MIN_INDEX <= unicodeIndex && unicodeIndex <= HALF_KIGOU4_MAX_INDEX)) {
                    // Only half-width symbols reach this test. A half-width character whose flag
                    // is clear, such as '1' with NUM_TO_FULL clear, also lands in this else
                    // branch, matches none of the full-width tests and is copied as-is. With the
                    // flag set, '!' becomes 0x21 + 0xFEE0 = 0xFF01.
                    if ((convertRule & KIGOU_TO_FULL) == KIGOU_TO_FULL) {
                        //	1文字取り出した１文字に、ConvertionConstant をプラスして、文字列に足す
                        retStr = retStr + (char)(orgStr [i] + StringWidthConverter.ConvertionConstant);
                        // This skips the full-width tests and the plain copy below. Without it,
                        // the converted symbol would be followed by the original one.
                        continue;
                    }
                }
                //	そうでない場合で、かつ、
                //	1文字のindexが全角数字の場合
                if (FULL_NUM_MIN_INDEX <= unicodeIndex && unicodeIndex <= 0xFF19 && (convertRule & NUM_TO_FULL) == 0) {
                    //	1文字取り出した１文字に、ConvertionConstant をマイナスして、文字列に足す
                    retStr = retStr + (char)(orgStr [i] - StringWidthConverter.ConvertionConstant);
                    //	1文字のindexが全角英大文字Ａ～Ｚの場合
                } else if (FULL_AB_L_MIN_INDEX <= unicodeIndex && unicodeIndex <= FULL_AB_L_MAX_INDEX && (convertRule & AB_L_TO_FULL) == 0) {
                    //	1文字取り出した１文字に、ConvertionConstant をマイナスして、文字列に足す
                    //	（定数ConvertionConstant = 全角英大文字A - 半角英大文字A）
                    //
                    //	英数字の場合、半角英数ｰ全角英数変換の場合に限らず、
                    //	「全角英数→半角英数」には、この処理で変換するのが正
                    retStr = retStr + (char)(orgStr [i] - StringWidthConverter.ConvertionConstant);
                    //	1文字のindexが全角英小文字ａ～ｚの場合
                } else if (FULL_AB_S_MIN_INDEX <= unicodeIndex && unicodeIndex <= FULL_AB_S_MAX_INDEX && (convertRule & AB_S_TO_FULL) == 0) {
                    //	1文字取り出した１文字に、ConvertionConstant をマイナスして、文字列に足す
                    //	（定数ConvertionConstant = 全角英小文字a - 半角英小文字a）
                    //
                    //	英数字の場合、半角英数ｰ全角英数変換の場合に限らず、
                    //	「全角英数→半角英数」には、この処理で変換するのが正
                    retStr = retStr + (char)(orgStr [i] - StringWidthConverter.ConvertionConstant);
                    //	1文字のindexが全角カナの場合
                } else if ((FULL_KANA_MIN_INDEX <= unicodeIndex && unicodeIndex <= FULL_KANA_MAX_INDEX || unicodeIndex == 0x30FC) && (convertRule & KANA_TO_FULL) == 0) {
                    //	1文字取り出した１文字の全角カナに対応する半角カナを返して、文字列に足す
                    retStr = retStr + convertToHalfWidthKana (orgStr [i]);
                } else {
                    //	1文字のindexが全角記号の場合
                    if ((FULL_KIGOU1_MIN_INDEX <= unicodeIndex && unicodeIndex <= FULL_KIGOU1_MAX_INDEX)
                        || (FULL_KIGOU2_MIN_INDEX <= unicodeIndex && unicodeIndex <= FULL_KIGOU2_MAX_INDEX)
                        || (FULL_KIGOU3_MIN_INDEX <= unicodeIndex && unicodeIndex <= FULL_KIGOU3_MAX_INDEX)
                        || (FULL_KIGOU4_MIN_INDEX <= unicodeIndex && unicodeIndex <= FULL_KIGOU4_MAX_INDEX)) {
                        // A full-width symbol with KIGOU_TO_FULL set falls through to the plain
                        // copy. The full-width digit and letter tests above shift down in the same
                        // way, for example 0xFF11 - 0xFEE0 = 0x31.
                        if ((convertRule & KIGOU_TO_FULL) == 0) {
                            //	1文字取り出した１文字に、ConvertionConstant をマイナスして、文字列に足す
                            retStr = retStr + (char)(orgStr [i] - StringWidthConverter.ConvertionConstant);
                            // This skips the copy below, which would otherwise append the original
                            // full-width symbol after its half-width form.
                            continue;
                        }
                    }
                    //	1文字をそのまま文字列に足す
                    retStr = retStr + orgStr [i];
                }
            }
        }
        // The output length can differ from the input. With KANA_TO_FULL clear, a voiced
        // full-width katakana becomes two characters. With KANA_TO_FULL set, a half-width kana
        // plus its mark becomes one, for example ｶ at 0x30AB followed by the voiced mark gives
        // 0x30AC.
        return retStr;
    }

    /// <summary>
    /// Every flag is set, so half-width digits, letters, symbols and kana become full width, and
    /// full-width characters stay as they are.
    /// </summary>
    public static string ConvertToFullWidth(string halfWidthStr) {
        return (ConvertString(halfWidthStr, NUM_TO_FULL | AB_L_TO_FULL | AB_S_TO_FULL | KANA_TO_FULL | KIGOU_TO_FULL));
    }

    /// <summary>
    /// Every flag is clear, so full-width digits, letters and symbols shift down by 0xFEE0, and
    /// half-width input is copied unchanged.
    /// </summary>
    public static string ConvertToHalfWidth(string fullWidthStr) {

        // 「文字列に含まれる全角カナ、半角カナ -> 半角カナ」で変換するために
        // 「0」をパラメーターとする
        return (ConvertString(fullWidthStr, 0));
    }

    /// <summary>
    /// Voiced and semi-voiced katakana become two half-width characters, the base kana plus its
    /// mark. Small ka and ke become their full-size half-width forms, as small wa does.
    /// </summary>
    private static string convertToHalfWidthKana(char org) {

        // ConvertString calls this only for 0x30A1 to 0x30F6 and for 0x30FC, and it appends the
        // returned string as-is.
        switch (org) {
        // 全角 -> 半角カナ

        // 取り出した１文字が「ァ」の場合
        case 'ァ':
            return "ｧ";
        case 'ア':
            return "ｱ";
        case 'ィ':
            return "ｨ";
        case 'イ':
            return "ｲ";
        case 'ゥ':
            return "ｩ";
        case 'ウ':
            return "ｳ";
        case 'ェ':
            return "ｪ";
        case 'エ':
            return "ｴ";
        case 'ォ':
            return "ｫ";
        case 'オ':
            return "ｵ";
        case 'カ':
            return "ｶ";
        case 'ガ':
            // The voiced mark follows the base kana as a separate character.
            // convertToFullWidthKana reads this pair back by adding 1 to the base value.
            return "ｶﾞ";
        case 'キ':
            return "ｷ";
        case 'ギ':
            return "ｷﾞ";
        case 'ク':
            return "ｸ";
        case 'グ':
            return "ｸﾞ";
        case 'ケ':
            return "ｹ";
        case 'ゲ':
            return "ｹﾞ";
        case 'コ':
            return "ｺ";
        case 'ゴ':
            return "ｺﾞ";
        case 'サ':
            return "ｻ";
        case 'ザ':
            return "ｻﾞ";
        case 'シ':
            return "ｼ";
        case 'ジ':
            return "ｼﾞ";
        case 'ス':
            return "ｽ";
        case 'ズ':
            return "ｽﾞ";
        case 'セ':
            return "ｾ";
        case 'ゼ':
            return "ｾﾞ";
        case 'ソ':
            return "ｿ";
        case 'ゾ':
            return "ｿﾞ";
        case 'タ':
            return "ﾀ";
        case 'ダ':
            return "ﾀﾞ";
        case 'チ':
            return "ﾁ";
        case 'ヂ':
            return "ﾁﾞ";
        case 'ッ':
            return "ｯ";
        case 'ツ':
            return "ﾂ";
        case 'ヅ':
            return "ﾂﾞ";
        case 'テ':
            return "ﾃ";
        case 'デ':
            return "ﾃﾞ";
        case 'ト':
            return "ﾄ";
        case 'ド':
            return "ﾄﾞ";
        case 'ナ':
            return "ﾅ";
        case 'ニ':
            return "ﾆ";
        case 'ヌ':
            return "ﾇ";
        case 'ネ':
            return "ﾈ";
        case 'ノ':
            return "ﾉ";
        case 'ハ':
            return "ﾊ";
        case 'バ':
            return "ﾊﾞ";
        case 'パ':
            // Semi-voiced kana take the other mark, which convertToFullWidthKana reads back by
            // adding 2 to the base, for example 0x30CF + 2 = 0x30D1 for ﾊ.
            return "ﾊﾟ";
        case 'ヒ':
            return "ﾋ";
        case 'ビ':
            return "ﾋﾞ";
        case 'ピ':
            return "ﾋﾟ";
        case 'フ':
            return "ﾌ";
        case 'ブ':
            return "ﾌﾞ";
        case 'プ':
            return "ﾌﾟ";
        case 'ヘ':
            return "ﾍ";
        case 'ベ':
            return "ﾍﾞ";
        case 'ペ':
            return "ﾍﾟ";
        case 'ホ':
            return "ﾎ";
        case 'ボ':
            return "ﾎﾞ";
        case 'ポ':
            return "ﾎﾟ";
        case 'マ':
            return "ﾏ";
        case 'ミ':
            return "ﾐ";
        case 'ム':
            return "ﾑ";
        case 'メ':
            return "ﾒ";
        case 'モ':
            return "ﾓ";
        case 'ャ':
            return "ｬ";
        case 'ヤ':
            return "ﾔ";
        case 'ュ':
            return "ｭ";
        case 'ユ':
            return "ﾕ";
        case 'ョ':
            return "ｮ";
        case 'ヨ':
            return "ﾖ";
        case 'ラ':
            return "ﾗ";
        case 'リ':
            return "ﾘ";
        case 'ル':
            return "ﾙ";
        case 'レ':
            return "ﾚ";
        case 'ロ':
            return "ﾛ";
        case 'ヮ':
            // A round trip to half width and back therefore yields the full-size kana, which is
            // 0x30EF for ﾜ.
            return "ﾜ";
        case 'ワ':
            return "ﾜ";
        case 'ヲ':
            return "ｦ";
        case 'ン':
            return "ﾝ";
        case 'ヴ':
            // The reverse method does not add 1 for ｳ followed by the voiced mark; it assigns that
            // pair its own value.
            return "ｳﾞ";
        case 'ヵ':
            return "ｶ";
        case 'ヶ':
            return "ｹ";
        case 'ー':
            // Reached for 0x30FC, the value that convertToFullWidthKana gives ｰ. ConvertString
            // tests this value apart from the katakana range.
            return "ｰ";
        }
        // Katakana with no half-width form, such as ヰ and ヱ, stay as they are.
        return org.ToString();
    }

    /// <summary>
    /// Returns one full-width katakana for the half-width kana at org[i]. When the next character
    /// is a sound mark, the mark is folded in and i is advanced past it through the ref parameter,
    /// so ConvertString's loop steps beyond both.
    /// </summary>
    private static char convertToFullWidthKana (String org, ref int i) {

        // 一文字ずつ分解
        char orgChar = org [i];

        // Every character of the half-width kana range has a case below that replaces this.
        int kannaInt = 0x0000;

        // Each case gives the full-width code point of the unmarked kana, and the marked forms are
        // derived from that base value below.
        switch (orgChar) {
        // 半角 -> 全角カナ
        case 'ｦ':
            kannaInt = 0x30F2;
            break;
        case 'ｧ':
            kannaInt = FULL_KANA_MIN_INDEX;
            break;
        case 'ｱ':
            kannaInt = 0x30A2;
            break;
        case 'ｨ':
            kannaInt = 0x30A3;
            break;
        case 'ｲ':
            kannaInt = 0x30A4;
            break;
        case 'ｩ':
            kannaInt = 0x30A5;
            break;
        case 'ｳ':
            kannaInt = 0x30A6;
            break;
        case 'ｪ':
            kannaInt = 0x30A7;
            break;
        case 'ｴ':
            kannaInt = 0x30A8;
            break;
        case 'ｫ':
            kannaInt = 0x30A9;
            break;
        case 'ｵ':
            kannaInt = 0x30AA;
            break;
        case 'ｶ':
            kannaInt = 0x30AB;
            break;
        case 'ｷ':
            kannaInt = 0x30AD;
            break;
        case 'ｸ':
            kannaInt = 0x30AF;
            break;
        case 'ｹ':
            kannaInt = 0x30B1;
            break;
        case 'ｺ':
            kannaInt = 0x30B3;
            break;
        case 'ｻ':
            kannaInt = 0x30B5;
            break;
        case 'ｼ':
            kannaInt = 0x30B7;
            break;
        case 'ｽ':
            kannaInt = 0x30B9;
            break;
        case 'ｾ':
            kannaInt = 0x30BB;
            break;
        case 'ｿ':
            kannaInt = 0x30BD;
            break;
        case 'ﾀ':
            kannaInt = 0x30BF;
            break;
        case 'ﾁ':
            kannaInt = 0x30C1;
            break;
        case 'ｯ':
            kannaInt = 0x30C3;
            break;
        case 'ﾂ':
            kannaInt = 0x30C4;
            break;
        case 'ﾃ':
            kannaInt = 0x30C6;
            break;
        case 'ﾄ':
            kannaInt = 0x30C8;
            break;
        case 'ﾅ':
            kannaInt = 0x30CA;
            break;
        case 'ﾆ':
            kannaInt = 0x30CB;
            break;
        case 'ﾇ':
            kannaInt = 0x30CC;
            break;
        case 'ﾈ':
            kannaInt = 0x30CD;
            break;
        case 'ﾉ':
            kannaInt = 0x30CE;
            break;
        case 'ﾊ':
            kannaInt = 0x30CF;
            break;
        case 'ﾋ':
            kannaInt = 0x30D2;
            break;
        case 'ﾌ':
            kannaInt = 0x30D5;
            break;
        case 'ﾍ':
            kannaInt = 0x30D8;
            break;
        case 'ﾎ':
            kannaInt = 0x30DB;
            break;
        case 'ﾏ':
            kannaInt = 0x30DE;
            break;
        case 'ﾐ':
            kannaInt = 0x30DF;
            break;
        case 'ﾑ':
            kannaInt = 0x30E0;
            break;
        case 'ﾒ':
            kannaInt = 0x30E1;
            break;
        case 'ﾓ':
            kannaInt = 0x30E2;
            break;
        case 'ｬ':
            kannaInt = 0x30E3;
            break;
        case 'ﾔ':
            kannaInt = 0x30E4;
            break;
        case 'ｭ':
            kannaInt = 0x30E5;
            break;
        case 'ﾕ':
            kannaInt = 0x30E6;
            break;
        case 'ｮ':
            kannaInt = 0x30E7;
            break;
        case 'ﾖ':
            kannaInt = 0x30E8;
            break;
        case 'ﾗ':
            kannaInt = 0x30E9;
            break;
        case 'ﾘ':
            kannaInt = 0x30EA;
            break;
        case 'ﾙ':
            kannaInt = 0x30EB;
            break;
        case 'ﾚ':
            kannaInt = 0x30EC;
            break;
        case 'ﾛ':
            kannaInt = 0x30ED;
            break;
        case 'ﾜ':
            kannaInt = 0x30EF;
            break;
        case 'ﾝ':
            kannaInt = 0x30F3;
            break;
        case 'ｰ':
            kannaInt = 0x30FC;
            break;
        }

        // The look-ahead runs only when another character follows, so a kana at the end of the
        // string is returned on its own.
        if (org.Length > i + 1) {

            // 次の文字を１文字見る
            char nextChar = org [i + 1];

            // 0xFF9E adds 1 to the base and consumes the mark, so ｶ at 0x30AB with the mark gives
            // 0x30AC.
            if (nextChar == 0xFF9E) {
                // ｳ is the one base whose voiced value is not base + 1, so it is given its own
                // value.
                if (kannaInt == 0x30A6) {
                    kannaInt = 0x30F4;
                } else {
                //	次の文字が0xFF9E（== ﾞ）の場合、
                //		濁音の全角カナにする
                kannaInt += 1;
                }
                // Advancing i here makes ConvertString's i++ land past the mark, so the mark is
                // not copied a second time.
                i = i + 1;
            }

            // The test uses nextChar as read before any advance. It cannot equal both marks, so at
            // most one mark is consumed. 0xFF9F adds 2, so ﾊ at 0x30CF becomes 0x30D1.
            if (nextChar == 0xFF9F) {
                kannaInt = kannaInt + 2;
                i = i + 1;
            }
        }

        // The int is cast back to a single UTF-16 char, and every value assigned above fits in
        // one.
        return (char) kannaInt;
    }

    //	文字列から文字を１文字取り出し、
    //	取り出した１文字（Char型）の整数値（int型）を返す
    private static int getUnicodeIndex(String str, int index) {
    //	「文字列の、文字列中第ｉ文字を、整数型に変換して、戻り値として返す」
    return str[index];
    }
}
