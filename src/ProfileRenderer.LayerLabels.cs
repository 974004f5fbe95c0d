/*
 * Builds labelled map geometry on a TatukGIS vector layer and gathers the point lists that outline
 * profile areas. Labels go through AddColoredLabel, which turns a System.Drawing color into an
 * integer with ColorToAciIndex and passes it to AddLabel. AddLabel flips the Y coordinate against
 * PlotBottom and stores the text, angle, color index and a fixed height as shape fields.
 * CollectHandlesByLayer reads the interleaved Indices list to gather node or conduit shape ids of
 * one priority, and UpdateExtents widens the shared BaseY and MinValue bounds one series at a
 * time. CollectLeftEdge, BuildOutline and AppendReversed walk gclass91_0 from the far end toward
 * index 0 and append points to a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public partial class ProfileRenderer
{
    /// <summary>
    /// Maps a color to an integer by exact match on its R, G and B bytes. The alpha byte is never
    /// read, so a half-transparent color matches the same entry as an opaque one with equal
    /// channels. Branches are tested from top to bottom and the first match sets the result, so the
    /// order of the chain is part of the mapping.
    /// </summary>
    private int ColorToAciIndex(Color color)
    {
        // Every branch below assigns this exactly once, so the single return at the end always has
        // a value.
        int result;
        // There is no tolerance in any comparison: a channel off by one, such as R=254, G=0, B=0,
        // matches nothing and falls through to the final default of 0.
        if (color.R == 255 && color.G == 0 && color.B == 0)
        {
            result = 1;
        }
        else if (color.R == 255 && color.G == 255 && color.B == 0)
        {
            result = 2;
        }
        else if (color.R == 0 && color.G == 255 && color.B == 0)
        {
            result = 3;
        }
        else if (color.R == 0 && color.G == 255 && color.B == 255)
        {
            result = 4;
        }
        else if (color.R == 0 && color.G == 0 && color.B == 255)
        {
            result = 5;
        }
        else if (color.R == 255 && color.G == 0 && color.B == 255)
        {
            result = 6;
        }
        else if (color.R == 128 && color.G == 128 && color.B == 128)
        {
            // Index 7 is skipped in this opening run of 1 to 9. It is produced only by the triple
            // with all three channels at zero, near the end of the chain.
            result = 8;
        }
        else if (color.R == 192 && color.G == 192 && color.B == 192)
        {
            result = 9;
        }
        else if (color.R == 255 && color.G == 0 && color.B == 0)
        {
            result = 10;
        }
        else if (color.R == 255 && color.G == 120 && color.B == 112)
        {
            result = 11;
        }
        else if (color.R == 192 && color.G == 0 && color.B == 0)
        {
            result = 12;
        }
        else if (color.R == 207 && color.G == 103 && color.B == 96)
        {
            result = 13;
        }
        else if (color.R == 144 && color.G == 0 && color.B == 0)
        {
            result = 14;
        }
        else if (color.R == 144 && color.G == 72 && color.B == 79)
        {
            result = 15;
        }
        else if (color.R == 127 && color.G == 0 && color.B == 0)
        {
            result = 16;
        }
        else if (color.R == 112 && color.G == 56 && color.B == 48)
        {
            result = 17;
        }
        else if (color.R == 79 && color.G == 0 && color.B == 0)
        {
            result = 18;
        }
        else if (color.R == 79 && color.G == 39 && color.B == 32)
        {
            result = 19;
        }
        else if (color.R == 255 && color.G == 56 && color.B == 0)
        {
            result = 20;
        }
        else if (color.R == 255 && color.G == 159 && color.B == 127)
        {
            result = 21;
        }
        else if (color.R == 192 && color.G == 48 && color.B == 0)
        {
            result = 22;
        }
        else if (color.R == 207 && color.G == 127 && color.B == 96)
        {
            result = 23;
        }
        else if (color.R == 144 && color.G == 32 && color.B == 0)
        {
            result = 24;
        }
        else if (color.R == 144 && color.G == 88 && color.B == 64)
        {
            result = 25;
        }
        else if (color.R == 112 && color.G == 24 && color.B == 0)
        {
            result = 26;
        }
        else if (color.R == 127 && color.G == 72 && color.B == 63)
        {
            result = 27;
        }
        else if (color.R == 79 && color.G == 16 && color.B == 0)
        {
            result = 28;
        }
        else if (color.R == 64 && color.G == 40 && color.B == 31)
        {
            result = 29;
        }
        else if (color.R == 255 && color.G == 127 && color.B == 0)
        {
            result = 30;
        }
        else if (color.R == 255 && color.G == 191 && color.B == 127)
        {
            result = 31;
        }
        else if (color.R == 207 && color.G == 103 && color.B == 0)
        {
            result = 32;
        }
        else if (color.R == 192 && color.G == 151 && color.B == 96)
        {
            result = 33;
        }
        else if (color.R == 159 && color.G == 72 && color.B == 0)
        {
            result = 34;
        }
        else if (color.R == 144 && color.G == 112 && color.B == 79)
        {
            result = 35;
        }
        else if (color.R == 127 && color.G == 63 && color.B == 0)
        {
            result = 36;
        }
        else if (color.R == 127 && color.G == 95 && color.B == 63)
        {
            result = 37;
        }
        else if (color.R == 64 && color.G == 32 && color.B == 0)
        {
            result = 38;
        }
        else if (color.R == 64 && color.G == 55 && color.B == 31)
        {
            result = 39;
        }
        else if (color.R == 255 && color.G == 191 && color.B == 0)
        {
            result = 40;
        }
        else if (color.R == 255 && color.G == 216 && color.B == 127)
        {
            result = 41;
        }
        else if (color.R == 207 && color.G == 152 && color.B == 0)
        {
            result = 42;
        }
        else if (color.R == 192 && color.G == 175 && color.B == 96)
        {
            result = 43;
        }
        else if (color.R == 144 && color.G == 112 && color.B == 0)
        {
            result = 44;
        }
        else if (color.R == 144 && color.G == 128 && color.B == 64)
        {
            result = 45;
        }
        else if (color.R == 112 && color.G == 88 && color.B == 0)
        {
            result = 46;
        }
        else if (color.R == 127 && color.G == 111 && color.B == 63)
        {
            result = 47;
        }
        else if (color.R == 64 && color.G == 55 && color.B == 0)
        {
            result = 48;
        }
        else if (color.R == 64 && color.G == 63 && color.B == 31)
        {
            result = 49;
        }
        else if (color.R == 255 && color.G == 255 && color.B == 0)
        {
            result = 50;
        }
        else if (color.R == 255 && color.G == 255 && color.B == 112)
        {
            result = 51;
        }
        else if (color.R == 207 && color.G == 200 && color.B == 0)
        {
            result = 52;
        }
        else if (color.R == 192 && color.G == 200 && color.B == 96)
        {
            result = 53;
        }
        else if (color.R == 144 && color.G == 151 && color.B == 0)
        {
            result = 54;
        }
        else if (color.R == 144 && color.G == 151 && color.B == 64)
        {
            result = 55;
        }
        else if (color.R == 144 && color.G == 152 && color.B == 0)
        {
            result = 56;
        }
        else if (color.R == 127 && color.G == 120 && color.B == 63)
        {
            result = 57;
        }
        else if (color.R == 79 && color.G == 72 && color.B == 0)
        {
            result = 58;
        }
        else if (color.R == 79 && color.G == 72 && color.B == 32)
        {
            result = 59;
        }
        else if (color.R == 191 && color.G == 255 && color.B == 0)
        {
            result = 60;
        }
        else if (color.R == 208 && color.G == 255 && color.B == 112)
        {
            result = 61;
        }
        else if (color.R == 144 && color.G == 200 && color.B == 0)
        {
            result = 62;
        }
        else if (color.R == 176 && color.G == 200 && color.B == 96)
        {
            result = 63;
        }
        else if (color.R == 111 && color.G == 151 && color.B == 0)
        {
            result = 64;
        }
        else if (color.R == 128 && color.G == 151 && color.B == 79)
        {
            result = 65;
        }
        else if (color.R == 95 && color.G == 127 && color.B == 0)
        {
            result = 66;
        }
        else if (color.R == 111 && color.G == 127 && color.B == 63)
        {
            result = 67;
        }
        else if (color.R == 48 && color.G == 72 && color.B == 0)
        {
            result = 68;
        }
        else if (color.R == 63 && color.G == 72 && color.B == 31)
        {
            result = 69;
        }
        else if (color.R == 127 && color.G == 255 && color.B == 0)
        {
            result = 70;
        }
        else if (color.R == 191 && color.G == 255 && color.B == 127)
        {
            result = 71;
        }
        else if (color.R == 95 && color.G == 200 && color.B == 0)
        {
            result = 72;
        }
        else if (color.R == 159 && color.G == 200 && color.B == 96)
        {
            result = 73;
        }
        else if (color.R == 64 && color.G == 151 && color.B == 0)
        {
            result = 74;
        }
        else if (color.R == 111 && color.G == 151 && color.B == 64)
        {
            result = 75;
        }
        else if (color.R == 63 && color.G == 120 && color.B == 0)
        {
            result = 76;
        }
        else if (color.R == 95 && color.G == 127 && color.B == 63)
        {
            result = 77;
        }
        else if (color.R == 31 && color.G == 72 && color.B == 0)
        {
            result = 78;
        }
        else if (color.R == 48 && color.G == 72 && color.B == 32)
        {
            result = 79;
        }
        else if (color.R == 63 && color.G == 255 && color.B == 0)
        {
            result = 80;
        }
        else if (color.R == 159 && color.G == 255 && color.B == 127)
        {
            result = 81;
        }
        else if (color.R == 47 && color.G == 200 && color.B == 0)
        {
            result = 82;
        }
        else if (color.R == 127 && color.G == 200 && color.B == 96)
        {
            result = 83;
        }
        else if (color.R == 31 && color.G == 151 && color.B == 0)
        {
            result = 84;
        }
        else if (color.R == 80 && color.G == 151 && color.B == 64)
        {
            result = 85;
        }
        else if (color.R == 31 && color.G == 127 && color.B == 0)
        {
            result = 86;
        }
        else if (color.R == 79 && color.G == 127 && color.B == 63)
        {
            result = 87;
        }
        else if (color.R == 15 && color.G == 72 && color.B == 0)
        {
            result = 88;
        }
        else if (color.R == 47 && color.G == 72 && color.B == 32)
        {
            result = 89;
        }
        else if (color.R == 0 && color.G == 255 && color.B == 0)
        {
            result = 90;
        }
        else if (color.R == 127 && color.G == 255 && color.B == 127)
        {
            result = 91;
        }
        else if (color.R == 0 && color.G == 200 && color.B == 0)
        {
            result = 92;
        }
        else if (color.R == 95 && color.G == 200 && color.B == 95)
        {
            result = 93;
        }
        else if (color.R == 0 && color.G == 151 && color.B == 0)
        {
            result = 94;
        }
        else if (color.R == 79 && color.G == 151 && color.B == 79)
        {
            result = 95;
        }
        else if (color.R == 0 && color.G == 127 && color.B == 0)
        {
            result = 96;
        }
        else if (color.R == 63 && color.G == 127 && color.B == 63)
        {
            result = 97;
        }
        else if (color.R == 0 && color.G == 72 && color.B == 0)
        {
            result = 98;
        }
        else if (color.R == 32 && color.G == 72 && color.B == 32)
        {
            result = 99;
        }
        else if (color.R == 0 && color.G == 255 && color.B == 63)
        {
            result = 100;
        }
        else if (color.R == 127 && color.G == 255 && color.B == 159)
        {
            result = 101;
        }
        else if (color.R == 0 && color.G == 200 && color.B == 47)
        {
            result = 102;
        }
        else if (color.R == 95 && color.G == 200 && color.B == 112)
        {
            result = 103;
        }
        else if (color.R == 0 && color.G == 151 && color.B == 32)
        {
            result = 104;
        }
        else if (color.R == 64 && color.G == 151 && color.B == 95)
        {
            result = 105;
        }
        else if (color.R == 0 && color.G == 120 && color.B == 31)
        {
            result = 106;
        }
        else if (color.R == 63 && color.G == 127 && color.B == 79)
        {
            result = 107;
        }
        else if (color.R == 0 && color.G == 72 && color.B == 15)
        {
            result = 108;
        }
        else if (color.R == 32 && color.G == 72 && color.B == 47)
        {
            result = 109;
        }
        else if (color.R == 0 && color.G == 255 && color.B == 127)
        {
            result = 110;
        }
        else if (color.R == 127 && color.G == 255 && color.B == 191)
        {
            result = 111;
        }
        else if (color.R == 0 && color.G == 200 && color.B == 96)
        {
            result = 112;
        }
        else if (color.R == 95 && color.G == 200 && color.B == 144)
        {
            result = 113;
        }
        else if (color.R == 0 && color.G == 151 && color.B == 64)
        {
            result = 114;
        }
        else if (color.R == 79 && color.G == 151 && color.B == 111)
        {
            result = 115;
        }
        else if (color.R == 0 && color.G == 127 && color.B == 63)
        {
            result = 116;
        }
        else if (color.R == 63 && color.G == 127 && color.B == 95)
        {
            result = 117;
        }
        else if (color.R == 0 && color.G == 72 && color.B == 32)
        {
            result = 118;
        }
        else if (color.R == 31 && color.G == 72 && color.B == 48)
        {
            result = 119;
        }
        else if (color.R == 0 && color.G == 255 && color.B == 191)
        {
            result = 120;
        }
        else if (color.R == 127 && color.G == 255 && color.B == 223)
        {
            result = 121;
        }
        else if (color.R == 0 && color.G == 200 && color.B == 144)
        {
            result = 122;
        }
        else if (color.R == 95 && color.G == 200 && color.B == 175)
        {
            result = 123;
        }
        else if (color.R == 0 && color.G == 151 && color.B == 111)
        {
            result = 124;
        }
        else if (color.R == 79 && color.G == 151 && color.B == 128)
        {
            result = 125;
        }
        else if (color.R == 0 && color.G == 120 && color.B == 95)
        {
            result = 126;
        }
        else if (color.R == 63 && color.G == 127 && color.B == 111)
        {
            result = 127;
        }
        else if (color.R == 0 && color.G == 72 && color.B == 48)
        {
            result = 128;
        }
        else if (color.R == 32 && color.G == 72 && color.B == 63)
        {
            result = 129;
        }
        else if (color.R == 0 && color.G == 255 && color.B == 255)
        {
            result = 130;
        }
        else if (color.R == 127 && color.G == 255 && color.B == 255)
        {
            result = 131;
        }
        else if (color.R == 0 && color.G == 200 && color.B == 207)
        {
            result = 132;
        }
        else if (color.R == 96 && color.G == 200 && color.B == 207)
        {
            result = 133;
        }
        else if (color.R == 0 && color.G == 151 && color.B == 144)
        {
            result = 134;
        }
        else if (color.R == 64 && color.G == 151 && color.B == 144)
        {
            result = 135;
        }
        else if (color.R == 0 && color.G == 127 && color.B == 127)
        {
            result = 136;
        }
        else if (color.R == 63 && color.G == 127 && color.B == 127)
        {
            result = 137;
        }
        else if (color.R == 0 && color.G == 72 && color.B == 79)
        {
            result = 138;
        }
        else if (color.R == 32 && color.G == 72 && color.B == 79)
        {
            result = 139;
        }
        else if (color.R == 0 && color.G == 191 && color.B == 255)
        {
            result = 140;
        }
        else if (color.R == 127 && color.G == 223 && color.B == 255)
        {
            result = 141;
        }
        else if (color.R == 0 && color.G == 152 && color.B == 207)
        {
            result = 142;
        }
        else if (color.R == 96 && color.G == 176 && color.B == 207)
        {
            result = 143;
        }
        else if (color.R == 0 && color.G == 111 && color.B == 144)
        {
            result = 144;
        }
        else if (color.R == 64 && color.G == 128 && color.B == 144)
        {
            result = 145;
        }
        else if (color.R == 0 && color.G == 95 && color.B == 127)
        {
            result = 146;
        }
        else if (color.R == 63 && color.G == 111 && color.B == 127)
        {
            result = 147;
        }
        else if (color.R == 0 && color.G == 55 && color.B == 64)
        {
            result = 148;
        }
        else if (color.R == 31 && color.G == 63 && color.B == 64)
        {
            result = 149;
        }
        else if (color.R == 0 && color.G == 127 && color.B == 255)
        {
            result = 150;
        }
        else if (color.R == 112 && color.G == 184 && color.B == 255)
        {
            result = 151;
        }
        else if (color.R == 0 && color.G == 96 && color.B == 192)
        {
            result = 152;
        }
        else if (color.R == 96 && color.G == 151 && color.B == 207)
        {
            result = 153;
        }
        else if (color.R == 0 && color.G == 72 && color.B == 159)
        {
            result = 154;
        }
        else if (color.R == 79 && color.G == 112 && color.B == 144)
        {
            result = 155;
        }
        else if (color.R == 0 && color.G == 63 && color.B == 127)
        {
            result = 156;
        }
        else if (color.R == 63 && color.G == 95 && color.B == 127)
        {
            result = 157;
        }
        else if (color.R == 0 && color.G == 39 && color.B == 79)
        {
            result = 158;
        }
        else if (color.R == 32 && color.G == 56 && color.B == 79)
        {
            result = 159;
        }
        else if (color.R == 0 && color.G == 63 && color.B == 255)
        {
            result = 160;
        }
        else if (color.R == 127 && color.G == 159 && color.B == 255)
        {
            result = 161;
        }
        else if (color.R == 0 && color.G == 48 && color.B == 207)
        {
            result = 162;
        }
        else if (color.R == 96 && color.G == 127 && color.B == 207)
        {
            result = 163;
        }
        else if (color.R == 0 && color.G == 39 && color.B == 159)
        {
            result = 164;
        }
        else if (color.R == 64 && color.G == 95 && color.B == 144)
        {
            result = 165;
        }
        else if (color.R == 0 && color.G == 24 && color.B == 127)
        {
            result = 166;
        }
        else if (color.R == 63 && color.G == 79 && color.B == 127)
        {
            result = 167;
        }
        else if (color.R == 0 && color.G == 15 && color.B == 64)
        {
            result = 168;
        }
        else if (color.R == 32 && color.G == 47 && color.B == 79)
        {
            result = 169;
        }
        else if (color.R == 0 && color.G == 0 && color.B == 255)
        {
            result = 170;
        }
        else if (color.R == 127 && color.G == 127 && color.B == 255)
        {
            result = 171;
        }
        else if (color.R == 0 && color.G == 0 && color.B == 207)
        {
            result = 172;
        }
        else if (color.R == 95 && color.G == 96 && color.B == 192)
        {
            result = 173;
        }
        else if (color.R == 0 && color.G == 0 && color.B == 144)
        {
            result = 174;
        }
        else if (color.R == 79 && color.G == 72 && color.B == 159)
        {
            result = 175;
        }
        else if (color.R == 0 && color.G == 0 && color.B == 127)
        {
            result = 176;
        }
        else if (color.R == 63 && color.G == 63 && color.B == 127)
        {
            result = 177;
        }
        else if (color.R == 0 && color.G == 0 && color.B == 64)
        {
            result = 178;
        }
        else if (color.R == 32 && color.G == 39 && color.B == 79)
        {
            result = 179;
        }
        else if (color.R == 63 && color.G == 0 && color.B == 255)
        {
            result = 180;
        }
        else if (color.R == 159 && color.G == 127 && color.B == 255)
        {
            result = 181;
        }
        else if (color.R == 47 && color.G == 0 && color.B == 192)
        {
            result = 182;
        }
        else if (color.R == 127 && color.G == 103 && color.B == 207)
        {
            result = 183;
        }
        else if (color.R == 32 && color.G == 0 && color.B == 144)
        {
            result = 184;
        }
        else if (color.R == 80 && color.G == 72 && color.B == 144)
        {
            result = 185;
        }
        else if (color.R == 31 && color.G == 0 && color.B == 127)
        {
            result = 186;
        }
        else if (color.R == 79 && color.G == 63 && color.B == 127)
        {
            result = 187;
        }
        else if (color.R == 15 && color.G == 0 && color.B == 79)
        {
            result = 188;
        }
        else if (color.R == 47 && color.G == 39 && color.B == 79)
        {
            result = 189;
        }
        else if (color.R == 127 && color.G == 0 && color.B == 255)
        {
            result = 190;
        }
        else if (color.R == 191 && color.G == 127 && color.B == 255)
        {
            result = 191;
        }
        else if (color.R == 96 && color.G == 0 && color.B == 207)
        {
            result = 192;
        }
        else if (color.R == 144 && color.G == 103 && color.B == 207)
        {
            result = 193;
        }
        else if (color.R == 79 && color.G == 0 && color.B == 144)
        {
            result = 194;
        }
        else if (color.R == 111 && color.G == 72 && color.B == 144)
        {
            result = 195;
        }
        else if (color.R == 63 && color.G == 0 && color.B == 127)
        {
            result = 196;
        }
        else if (color.R == 95 && color.G == 63 && color.B == 127)
        {
            result = 197;
        }
        else if (color.R == 31 && color.G == 0 && color.B == 64)
        {
            result = 198;
        }
        else if (color.R == 48 && color.G == 39 && color.B == 79)
        {
            result = 199;
        }
        else if (color.R == 191 && color.G == 0 && color.B == 255)
        {
            result = 200;
        }
        else if (color.R == 223 && color.G == 127 && color.B == 255)
        {
            result = 201;
        }
        else if (color.R == 144 && color.G == 0 && color.B == 207)
        {
            result = 202;
        }
        else if (color.R == 175 && color.G == 96 && color.B == 192)
        {
            result = 203;
        }
        else if (color.R == 111 && color.G == 0 && color.B == 144)
        {
            result = 204;
        }
        else if (color.R == 128 && color.G == 72 && color.B == 159)
        {
            result = 205;
        }
        else if (color.R == 95 && color.G == 0 && color.B == 127)
        {
            result = 206;
        }
        else if (color.R == 96 && color.G == 56 && color.B == 112)
        {
            result = 207;
        }
        else if (color.R == 48 && color.G == 0 && color.B == 64)
        {
            result = 208;
        }
        else if (color.R == 64 && color.G == 39 && color.B == 79)
        {
            result = 209;
        }
        else if (color.R == 255 && color.G == 0 && color.B == 255)
        {
            result = 210;
        }
        else if (color.R == 255 && color.G == 127 && color.B == 255)
        {
            result = 211;
        }
        else if (color.R == 192 && color.G == 0 && color.B == 192)
        {
            result = 212;
        }
        else if (color.R == 192 && color.G == 96 && color.B == 192)
        {
            result = 213;
        }
        else if (color.R == 144 && color.G == 0 && color.B == 144)
        {
            result = 214;
        }
        else if (color.R == 144 && color.G == 72 && color.B == 144)
        {
            result = 215;
        }
        else if (color.R == 127 && color.G == 0 && color.B == 127)
        {
            result = 216;
        }
        else if (color.R == 127 && color.G == 63 && color.B == 127)
        {
            result = 217;
        }
        else if (color.R == 79 && color.G == 0 && color.B == 79)
        {
            result = 218;
        }
        else if (color.R == 64 && color.G == 32 && color.B == 64)
        {
            result = 219;
        }
        else if (color.R == 255 && color.G == 0 && color.B == 191)
        {
            result = 220;
        }
        else if (color.R == 255 && color.G == 127 && color.B == 223)
        {
            result = 221;
        }
        else if (color.R == 192 && color.G == 0 && color.B == 144)
        {
            result = 222;
        }
        else if (color.R == 192 && color.G == 96 && color.B == 175)
        {
            result = 223;
        }
        else if (color.R == 144 && color.G == 0 && color.B == 111)
        {
            result = 224;
        }
        else if (color.R == 144 && color.G == 72 && color.B == 128)
        {
            result = 225;
        }
        else if (color.R == 127 && color.G == 0 && color.B == 95)
        {
            result = 226;
        }
        else if (color.R == 127 && color.G == 56 && color.B == 111)
        {
            result = 227;
        }
        else if (color.R == 64 && color.G == 0 && color.B == 48)
        {
            result = 228;
        }
        else if (color.R == 79 && color.G == 39 && color.B == 63)
        {
            result = 229;
        }
        else if (color.R == 255 && color.G == 0 && color.B == 127)
        {
            result = 230;
        }
        else if (color.R == 255 && color.G == 127 && color.B == 191)
        {
            result = 231;
        }
        else if (color.R == 192 && color.G == 0 && color.B == 95)
        {
            result = 232;
        }
        else if (color.R == 192 && color.G == 96 && color.B == 144)
        {
            result = 233;
        }
        else if (color.R == 159 && color.G == 0 && color.B == 79)
        {
            result = 234;
        }
        else if (color.R == 144 && color.G == 72 && color.B == 111)
        {
            result = 235;
        }
        else if (color.R == 127 && color.G == 0 && color.B == 63)
        {
            result = 236;
        }
        else if (color.R == 127 && color.G == 63 && color.B == 95)
        {
            result = 237;
        }
        else if (color.R == 64 && color.G == 0 && color.B == 31)
        {
            result = 238;
        }
        else if (color.R == 64 && color.G == 32 && color.B == 48)
        {
            result = 239;
        }
        else if (color.R == 255 && color.G == 0 && color.B == 63)
        {
            result = 240;
        }
        else if (color.R == 255 && color.G == 127 && color.B == 159)
        {
            result = 241;
        }
        else if (color.R == 207 && color.G == 0 && color.B == 48)
        {
            result = 242;
        }
        else if (color.R == 207 && color.G == 103 && color.B == 127)
        {
            result = 243;
        }
        else if (color.R == 144 && color.G == 0 && color.B == 32)
        {
            result = 244;
        }
        else if (color.R == 144 && color.G == 72 && color.B == 95)
        {
            result = 245;
        }
        else if (color.R == 127 && color.G == 0 && color.B == 31)
        {
            result = 246;
        }
        else if (color.R == 127 && color.G == 63 && color.B == 79)
        {
            result = 247;
        }
        else if (color.R == 79 && color.G == 0 && color.B == 15)
        {
            result = 248;
        }
        else if (color.R == 64 && color.G == 32 && color.B == 47)
        {
            result = 249;
        }
        else if (color.R == 47 && color.G == 47 && color.B == 47)
        {
            result = 250;
        }
        else if (color.R == 80 && color.G == 88 && color.B == 80)
        {
            result = 251;
        }
        else if (color.R == 128 && color.G == 128 && color.B == 128)
        {
            result = 252;
        }
        else if (color.R == 175 && color.G == 175 && color.B == 175)
        {
            result = 253;
        }
        else if (color.R == 208 && color.G == 215 && color.B == 208)
        {
            result = 254;
        }
        else if (color.R == 255 && color.G == 255 && color.B == 255)
        {
            // R=255, G=255, B=255 yields 255, the top of the range. With the default of 0 at the
            // bottom, every result stays within 0 to 255.
            result = 255;
        }
        else if (color.R == 255 && color.G == 255 && color.B == 255)
        {
            result = 0;
        }
        else if (color.R == 215 && color.G == 198 && color.B == 198)
        {
            // These trailing triples map onto indices already used higher up. R=215, G=198, B=198
            // also yields 254, and the next branch's triple also yields 140. The mapping is
            // therefore many-to-one, and an index cannot be turned back into a single color.
            result = 254;
        }
        else if (color.R == 0 && color.G == 215 && color.B == 255)
        {
            result = 140;
        }
        else if (color.R == 0 && color.G == 0 && color.B == 0)
        {
            // The triple with every channel at zero yields 7.
            result = 7;
        }
        else
        {
            // Default for any triple not listed, including colors whose channels only come close
            // to a listed one.
            result = 0;
        }
        // The result always lies between 0 and 255. Callers such as AddColoredLabel write it
        // unchanged into a label field.
        return result;
    }

    /// <summary>
    /// Reduces the color to an index with ColorToAciIndex before AddLabel runs. An unlisted color
    /// is therefore written as 0, and AddLabel's null-layer and empty-text checks still apply.
    /// </summary>
    private void AddColoredLabel(TatukGIS.NDK.TGIS_LayerVector layer, TatukGIS.NDK.TGIS_Point point, string text, Color color, int angle = 0)
    {
        this.AddLabel(layer, point, text, this.ColorToAciIndex(color), angle);
    }

    /// <summary>
    /// Adds one text point to layer and tags it with label fields. Nothing is added when layer is
    /// null or when text is null or empty. The text, angle and colorIndex are stored as given, and
    /// the height field is 5 whatever the input.
    /// </summary>
    private void AddLabel(TatukGIS.NDK.TGIS_LayerVector layer, TatukGIS.NDK.TGIS_Point point, string text, int colorIndex, int angle = 0)
    {
        if (layer == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        // The shape kind comes from the numeric cast. The shape gets one part that holds one
        // point.
        TatukGIS.NDK.TGIS_Shape shape = layer.CreateShape((TatukGIS.NDK.TGIS_ShapeType)4);
        // Reset clears the new shape before any geometry is added. The Lock and Unlock calls wrap
        // the part and point additions, so the geometry is fully built before MakeEditable runs.
        shape.Reset();
        shape.Lock((TatukGIS.NDK.TGIS_Lock)1);
        shape.AddPart();
        // Flips the vertical axis against PlotBottom. With PlotBottom 200 and an incoming Y of 50
        // the stored Y is 150, and an incoming Y of 0 lands exactly on PlotBottom. The assignment
        // writes to the point parameter, so any later read of point in this method sees the
        // flipped value.
        point.Y = -point.Y + this.PlotBottom;
        shape.AddPoint(point);
        shape.Unlock();
        // The marker, label and field settings below are applied to the shape that MakeEditable
        // returns, not to the one built above. Any further edits must go through editable as well.
        TatukGIS.NDK.TGIS_Shape editable = shape.MakeEditable();
        ((TatukGIS.NDK.TGIS_ParamsFeature)editable.Params.Marker).Pattern = TatukGIS.NDK.TGIS_BrushStyle.Clear;
        ((TatukGIS.NDK.TGIS_ParamsFeature)editable.Params.Labels).Color = TatukGIS.NDK.TGIS_Color.Black;
        // The field names are string keys, so code that reads these shapes must use the same
        // spelling, including the mixed case of DXF_LABEL_Height.
        editable.SetField("DXF_TYPE", (object)"Text");
        editable.SetField("DXF_LABEL", (object)text);
        editable.SetField("DXF_LABEL_ANGLE", (object)angle);
        // colorIndex is stored only as this field. The display label color set just above is fixed
        // to black and does not follow colorIndex.
        editable.SetField("DXF_COLOR", (object)colorIndex);
        // The height is a constant 5 for every label, regardless of the text or the angle.
        editable.SetField("DXF_LABEL_Height", (object)5);
    }

    /// <summary>
    /// Appends to handles the ShapeId of each item with a visible label whose Priority equals
    /// layerType. handles is not cleared, so repeated calls add to it and can add the same id more
    /// than once. Indices is read as interleaved pairs: even positions index Nodes and odd
    /// positions index Conduits. Whether the main form reports layerType as enabled decides which
    /// of the two is scanned.
    /// </summary>
    internal void CollectHandlesByLayer(List<long> handles, int layerType)
    {
        // Any exception in the scan is swallowed. handles then keeps whatever ids were added
        // before the failure, and the caller gets no signal.
        try
        {
            if (this.MainForm.IsLayerTypeEnabled(layerType))
            {
                NodeElevationData node;
                // Starts at 0 and steps by 2. For Indices [3, 7, 5, 2] only Nodes[3] and Nodes[5]
                // are examined, and an empty Indices examines nothing.
                for (int i = 0; i < this.Indices.Count; i += 2)
                {
                    // If looking up this position in Nodes fails, the exception reaches the catch
                    // and the rest of the scan is skipped.
                    node = this.Nodes[this.Indices[i]];
                    // Null entries and hidden labels are skipped before the priority is compared,
                    // so only visible items of exactly this priority are collected.
                    if (node != null && !node.IsLabelHidden() && node.Priority == layerType)
                    {
                        handles.Add(node.ShapeId);
                    }
                }
            }
            else
            {
                ConduitLink conduit;
                // Starts at 1 and steps by 2. For Indices [3, 7, 5, 2] only Conduits[7] and
                // Conduits[2] are examined, and a list with fewer than two items examines nothing.
                for (int i = 1; i < this.Indices.Count; i += 2)
                {
                    conduit = this.Conduits[this.Indices[i]];
                    // Applies the same filter as the node branch: a non-null entry with a visible
                    // label and a matching priority.
                    if (conduit != null && !conduit.IsLabelHidden() && conduit.Priority == layerType)
                    {
                        handles.Add(conduit.ShapeId);
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Widens the running vertical bounds to take in one series. BaseY only ever grows toward a
    /// series maximum, and MinValue only ever shrinks toward a series minimum. Whatever sets their
    /// starting values must run before the first series is passed in, because the bounds never move
    /// back.
    /// </summary>
    private void UpdateExtents(LineSeries series)
    {
        // A series that reports itself invalid leaves both bounds untouched, so its values never
        // affect the extents.
        if (!series.GetIsValid())
        {
            return;
        }
        // Example: with BaseY at 40, a series peaking at 55.5 sets BaseY to 55.5. A later series
        // peaking at 30 leaves it at 55.5.
        if (this.BaseY < series.GetMaxY())
        {
            // The value is stored as float, so a maximum held with more precision is rounded when
            // it is stored.
            this.BaseY = (float)series.GetMaxY();
        }
        // Example: with MinValue at 10, a series whose minimum is -3 lowers it to -3. A later
        // minimum of 2 leaves it at -3.
        if (this.MinValue > series.GetMinY())
        {
            this.MinValue = (float)series.GetMinY();
        }
    }

    /// <summary>
    /// Walks segments backward from startIndex toward 0 and adds two points for each one. The walk
    /// stops at the first segment whose IsLinkedValid check against Conduits returns true; that
    /// segment adds nothing. Each step also reads element i + 1, so startIndex must be below the
    /// last index of gclass91_0. The points are appended after whatever state.Points already holds.
    /// </summary>
    private void CollectLeftEdge(int startIndex, ref ProfileRenderer.PathState state)
    {
        for (int i = startIndex; i >= 0; i--)
        {
            // The check runs before any point is added, so if the segment at startIndex is itself
            // linked, nothing is added at all.
            if (this.gclass91_0[i].IsLinkedValid(this.Conduits))
            {
                break;
            }
            // Traces the lower edge right to left: first the OriginX of element i + 1 with its
            // MinA, then the OriginX of element i with its MinB. Example: startIndex 2 with no
            // linked segment visits segments 2, 1 and 0 and adds six points.
            state.Points.Add(new PointF(this.gclass91_0[i + 1].OriginX, this.gclass91_0[i + 1].MinA));
            state.Points.Add(new PointF(this.gclass91_0[i].OriginX, this.gclass91_0[i].MinB));
        }
    }

    /// <summary>
    /// Builds an outline in request.Points. It starts from GetLastPoint for request.Index and
    /// request.Reverse, then walks segments from PointCount - 2 down to 0. Each segment adds its
    /// TopPoints if IsLinkedValid holds, otherwise its IntersectionPoints if
    /// CountGroundFillCrossings finds a crossing for request.Index, otherwise two limit points.
    /// Arrays are appended in reverse so the outline runs from the far end back toward the origin.
    /// </summary>
    private void BuildOutline(ref ProfileRenderer.CurveRequest request)
    {
        // This point is added before any segment is read, so it leads the list even when no
        // segment adds a point.
        PointF item = this.GetLastPoint(request.Index, request.Reverse);
        request.Points.Add(item);
        // Starting at PointCount - 2 keeps i + 1 in range. With PointCount 4 the loop visits
        // segments 2, 1 and 0, and with PointCount 1 or less only the leading point is added.
        for (int i = this.PointCount - 2; i >= 0; i--)
        {
            if (this.gclass91_0[i].IsLinkedValid(this.Conduits))
            {
                // A null TopPoints array adds nothing, so a linked segment without top points adds
                // no points to the outline.
                this.AppendReversed(this.gclass91_0[i].TopPoints, ref request);
            }
            else if (this.CountGroundFillCrossings(i, request.Index) > 0)
            {
                // The crossing count is only worked out for segments that are not linked. Any
                // positive count selects the stored intersection points, and a null array again
                // adds nothing.
                this.AppendReversed(this.gclass91_0[i].IntersectionPoints, ref request);
            }
            else
            {
                // The fallback pair mirrors CollectLeftEdge but uses LimitA and LimitB: element i
                // + 1 first, then element i, keeping the right-to-left direction.
                request.Points.Add(new PointF(this.gclass91_0[i + 1].OriginX, this.gclass91_0[i + 1].LimitA));
                request.Points.Add(new PointF(this.gclass91_0[i].OriginX, this.gclass91_0[i].LimitB));
            }
        }
    }

    /// <summary>
    /// Appends points from last to first onto request.Points, so [a, b, c] is added as c, b, a. A
    /// null array is ignored and an empty one adds nothing.
    /// </summary>
    private void AppendReversed(PointF[] points, ref ProfileRenderer.CurveRequest request)
    {
        if (points == null)
        {
            return;
        }
        // Counting down from Length - 1 to 0 reverses the order. This keeps segment arrays in the
        // same right-to-left direction as the two-point fallbacks in BuildOutline.
        for (int i = points.Length - 1; i >= 0; i--)
        {
            request.Points.Add(points[i]);
        }
    }
}
