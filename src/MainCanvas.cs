internal partial class MainCanvas : Canvas
{
    public DJFont m_fontM;
    public DJFont m_fontS;
    public DJFont m_fontT;
    /// <summary>
    /// RND_type and RND_count hold the whole state of the sequence returned by RND_get, so the same
    /// starting pair always gives the same sequence of values.
    /// </summary>
    public int RND_type;
    public int RND_count;
    /// <summary>
    /// paint switches on m_iState - 2 and draws nothing while this is below 2; getDJFont also
    /// forces the main font while it is below 11.
    /// </summary>
    public int m_iState;
    public int m_iWndBG;
    public int m_iWndTitleBG;
    public int m_iWndTitleMenu;
    public int m_iWndTitleHajime;
    public int m_iWndTitleSonotaA;
    public int m_iWndTitleSonotaB;
    public int m_iWndTitleLogin;
    public int m_iWndCmd;
    public int m_iWndCRail;
    public int m_iWndCTrain;
    public int m_iWndCStation;
    public int m_iWndCTochi;
    public int m_iWndCFunc;
    public int m_iWndCFCBalance;
    public int m_iWndCFCRRate;
    public int m_iWndCFCFont;
    public int m_iWndDate;
    public int m_iWndFund;
    public int m_iWndTime;
    public int m_iWndMsg;
    public int m_iWndCoordinate;
    public int m_iWndPointCmd;
    public int m_iWndFormCmd;
    public int m_iWndStationState;
    public int m_iWndTrainCmd;
    public int m_iWndTrainState;
    public int m_iWndDia;
    public int m_iWndDiaTime;
    public int m_iWndTrainList;
    public int m_iWndRank;
    public int m_iWndYesNo;
    public int m_iWndBuyTrain;
    public int m_iWndEntryMain;
    public int m_iWndEntryCmd;
    public int m_iWndRankResultMain;
    public int m_iWndRankResultCmd;
    /// <summary>
    /// When nonzero, paint draws the message window on most screens; putMsg sets it, and the key
    /// handlers clear it whenever the cursor moves or a choice is confirmed or cancelled.
    /// </summary>
    public int m_iMsgWait;
    public int m_bRepaint;
    public int m_bPaint;
    public int m_bSend;
    public int m_bLogin;
    public static int m_b2IME;
    public J_String m_sNickName;
    public int m_iArrow;
    public int m_bCmd;
    public int m_bCRail;
    public int m_bCStation;
    public int m_bCTrain;
    public int m_bCTochi;
    public int m_bCFunc;
    public int m_bCFCBalance;
    public int m_bCFCRRate;
    public int m_bCFCFont;
    public int m_iCmdNow;
    public int m_bCursor;
    /// <summary>
    /// Focus row of the yes/no dialog: 0 is the yes/no row itself, and -1 and -2 are the rows above
    /// it, highlighted in the caller's window at index m_iYesNoY + 2.
    /// </summary>
    public int m_iYesNoY;
    public int m_iSubCmdPos;
    /// <summary>
    /// Running price filled by selectRegion (and used by constructRail after extendRail), then
    /// charged or refunded by buyTochi, sellTochi and constructRail.
    /// </summary>
    public long m_sqwCost;
    /// <summary>
    /// m_iFY and m_iFX are the anchor map cell for region and rail planning; paint only previews a
    /// plan while m_iFY is not -1.
    /// </summary>
    public int m_iFY;
    public int m_iFX;
    public int m_iFT;
    public int m_iSY;
    public int m_iDia;
    public int m_bPointDia;
    public int m_bPointCmd;
    public int m_bFormDia;
    public int m_bFormCmd;
    public int m_bTrainCmd;
    public int m_bBuyTrain;
    public int m_bYesNo;
    /// <summary>
    /// m_iDiaPos is the selected half-hour column (0..47 in a day), m_iDiaPS is the step moved per
    /// key and m_iDiaPF is the lower bound of the allowed window, with -1 meaning the position
    /// wraps around the day.
    /// </summary>
    public int m_iDiaPos;
    public int m_iDiaPF;
    public int m_iDiaPS;
    public int m_iTrainNo;
    public int m_bTrainLock;
    /// <summary>
    /// m_iTrainC is the highlighted row inside the train list window and m_iTrainS is how far the
    /// list is scrolled; buyTrain numbers a new train with their sum.
    /// </summary>
    public int m_iTrainC;
    public int m_iTrainS;
    public int m_bTrain;
    public uint m_dwCount;
    public int m_iBeforeHour;
    public int m_iBeforeDay;
    public int m_iBeforeMonth;
    public int m_iBeforeYear;
    public int m_iBuyTrain;
    public int m_iBuyTrainClr;
    /// <summary>
    /// paint moves this forward by at most one refresh interval per call, so it lags the real clock
    /// and is snapped forward only when it falls more than ten intervals behind.
    /// </summary>
    public uint m_dwLastRefresh;
    /// <summary>
    /// Game-clock value of the last save; saveAuto skips saving while m_la[0] still equals it.
    /// </summary>
    public long m_lSaveDT;
    public int m_iNextCount;
    public int m_iScanKeyCount;
    public byte m_bPutMap;
    public Transform m_trans;
    public Primitive m_prCursorW;
    public Primitive m_prCursorP;
    public Primitive m_prSea;
    public Primitive m_prPlatform;
    public Primitive m_prTrain;
    public Primitive m_prRail;
    /// <summary>
    /// Ground tiles for the 3D view, one per 8 by 8 block of map cells, indexed by blockY * 22 +
    /// blockX because 176 / 8 = 22.
    /// </summary>
    public Primitive[] m_praGround;
    /// <summary>
    /// Two primitives per building kind: slot no * 2 holds its triangles and no * 2 + 1 its quads,
    /// as built by createGroup_main.
    /// </summary>
    public Primitive[] m_praBuilding;
    /// <summary>
    /// Building groups indexed by map type - 7, so types 7 to 30 each pick their own model in
    /// putMap3D.
    /// </summary>
    public Group[] m_graBuilding;
    public int m_iMouseY;
    public int m_iMouseX;
    /// <summary>
    /// A left-button state above 1 is read as a drag in progress and -1 as a release; m_iMouseLY/LX
    /// are the press position and m_iMouseLRCY/LRCX the view centre when the drag began.
    /// </summary>
    public int m_iMouseL;
    public int m_iMouseLY;
    public int m_iMouseLX;
    public int m_iMouseLRCY;
    public int m_iMouseLRCX;
    public int m_iMouseR;
    public int m_iMouseWheel;
    public int m_bMouseMove;
    public int m_bMouseClick;
    public int m_bCursorMap;
    /// <summary>
    /// Pixel size of one map cell, set by renewBlockSize; every screen and map conversion divides
    /// or multiplies by it together with the 64 R units per cell.
    /// </summary>
    public int m_iBlockSize;
    public int m_iDiaSizeY;
    public int m_iDiaSizeX;
    /// <summary>
    /// m_sba, m_swa, m_sdwa and m_la are indexed scratch state saved as a whole. In m_swa, 0 is the
    /// RndMap cursor, 1 the zoom step, 2 and 3 the 3D cursor in R units, 4 and 5 the cursor cell
    /// and 6 and 7 the view centre in R units. In m_la, 0 is the game clock in ms, 1 the fund, 2
    /// the running cost and 3 the asset total.
    /// </summary>
    public sbyte[] m_sba;
    public short[] m_swa;
    public int[] m_sdwa;
    public long[] m_la;
    /// <summary>
    /// The four map layers each hold 176 * 176 cells indexed y * 176 + x; every accessor below
    /// bounds-checks y and x against 176 before touching them.
    /// </summary>
    public sbyte[] m_sbaMapTyp;
    public sbyte[] m_sbaMapPrm;
    public sbyte[] m_sbaMapPr2;
    public sbyte[] m_sbaMapVal;
    /// <summary>
    /// A shuffled permutation of all cell indices built by createMap; develop walks it with
    /// m_swa[0] so that land values are updated in a scattered order rather than row by row.
    /// </summary>
    public short[] RndMap;
    /// <summary>
    /// Packed colour per buyable train type; checkYesNoKey edits one byte of it at a time and
    /// buyTrain copies the entry into the new train.
    /// </summary>
    public int[] BuyTrainClr;
    /// <summary>
    /// Fixed 15-byte zero-padded buffers; toString trims them at the first zero byte, or at the
    /// array end when no zero is present.
    /// </summary>
    public sbyte[] LoginID;
    public sbyte[] LoginPass;
    public sbyte[] Plugin;
    public sbyte m_sbVer;
    public override unsafe void processIMEEvent(sbyte* s)
    {
        // paint returns at once while m_b2IME is nonzero, so setting it to 3 holds off drawing
        // while the composed text is picked up.
        m_sIME.op_Assign(s);
        m_b2IME = 3;
    }
    public void initKey()
    {
        // The order of this table matters: callers read indices 0 to 3 as the four arrows, 4 as
        // confirm and 5 as cancel, and m_scanKey tests each mask against the raw keypad bits in
        // this order.
        m_iaKA[0] = 131072;
        m_iaKA[1] = 524288;
        m_iaKA[2] = 65536;
        m_iaKA[3] = 262144;
        m_iaKA[4] = 1048576;
        m_iaKA[5] = 2097153;
        m_iaKA[6] = 1024;
        m_iaKA[7] = 2097152;
        m_iaKA[8] = 4194304;
        m_iaKA[9] = 1;
        m_iaKA[10] = 2;
        m_iaKA[11] = 4;
        m_iaKA[12] = 8;
        m_iaKA[13] = 16;
        m_iaKA[14] = 32;
        m_iaKA[15] = 64;
        m_iaKA[16] = 128;
        m_iaKA[17] = 256;
        m_iaKA[18] = 512;
    }
    public byte initFont()
    {
        int c;
        // Fonts are sized from the shorter screen side.
        if (getHeight() < getWidth())
        {
            c = getHeight();
        }
        else
        {
            c = getWidth();
        }
        byte result;
        // A zero side means the canvas has no size yet, so 0 is returned and the fonts are left
        // alone.
        if (0 == c)
        {
            result = 0;
        }
        else if (DJFont.m_iScr == c)
        {
            result = 1;
        }
        else
        {
            DJFont.m_iScr = c;
            m_fontM = DJFont.getFont(3);
            m_fontS = DJFont.getFont(2);
            m_fontT = DJFont.getFont(1);
            result = 1;
        }
        return result;
    }
    public int m_scanKey(int ms)
    {
        // Each key has a state in m_sbaKey (0 released, 1 just pressed, 2 held, 3 repeat) and a
        // timer in m_swaKey. Callers test state & 1, which is true only on the first press and on
        // each repeat.
        int iKCA = getKeypadState();
        for (int key = 0; key < 19; key++)
        {
            if (0 == (iKCA & m_iaKA[key]))
            {
                // After release the timer counts down from 0 and saturates at -32768 instead of
                // wrapping. For example, with a timer of -32760 and ms = 20 the step is cut to 8,
                // which leaves exactly -32768.
                if (m_swaKey[key] > 0)
                {
                    m_swaKey[key] = 0;
                }
                else
                {
                    int step;
                    if (ms < m_swaKey[key] + 32768)
                    {
                        step = ms;
                    }
                    else
                    {
                        step = m_swaKey[key] + 32768;
                    }
                    m_swaKey[key] = (short)(m_swaKey[key] - step);
                }
                m_sbaKey[key] = 0;
            }
            else if (0 == m_sbaKey[key])
            {
                m_sbaKey[key] = 1;
                m_swaKey[key] = 0;
            }
            else
            {
                m_swaKey[key] = (short)(m_swaKey[key] + ms);
                m_sbaKey[key] = 2;
                // Auto-repeat fires first when 192 ms have been held. Because the timer is reset
                // to 160, later repeats come every 32 ms: for example, at 16 ms per frame a repeat
                // comes every second frame.
                if (m_swaKey[key] >= 192)
                {
                    m_swaKey[key] = 160;
                    m_sbaKey[key] = 3;
                }
            }
        }
        return iKCA;
    }
    public int m_strlen(sbyte[] str)
    {
        int length = 0;
        // Stops at the first zero byte or at the end of the array, so a buffer filled right to the
        // end still gets a length.
        while (length < str.Length && str[length] != 0)
        {
            length = 1 + length;
        }
        return length;
    }
    public int RND_get(int n)
    {
        // The divisor steps through 1..2047. When it runs out it restarts at 1 and the offset
        // moves on, wrapping back to 1 past 1048575, so the quotient is always positive and the
        // result lies in 0..n-1; n must be positive.
        if (RND_count < 1 || RND_count > 2047)
        {
            RND_count = 1;
            RND_type = RND_type + 1;
        }
        if (RND_type < 1 || RND_type > 1048575)
        {
            RND_type = 1;
        }
        int value = (1561650090 - RND_type) / RND_count;
        RND_count = RND_count + 1;
        return value % n;
    }
    public int abs(int a)
    {
        int result;
        if (a <= 0)
        {
            result = -a;
        }
        else
        {
            result = a;
        }
        return result;
    }
    /// <summary>
    /// Counts decimal digits of the magnitude, with 0 giving 1 and anything of 100000000000 or more
    /// capped at 12; for example, -12345 gives 5.
    /// </summary>
    public int getKeta(long n)
    {
        if (n < 0)
        {
            n = -n;
        }
        int digits;
        if (n < 10L)
        {
            digits = 1;
        }
        else if (n < 100L)
        {
            digits = 2;
        }
        else if (n < 1000L)
        {
            digits = 3;
        }
        else if (n < 10000L)
        {
            digits = 4;
        }
        else if (n < 100000L)
        {
            digits = 5;
        }
        else if (n < 1000000L)
        {
            digits = 6;
        }
        else if (n < 10000000L)
        {
            digits = 7;
        }
        else if (n < 100000000L)
        {
            digits = 8;
        }
        else if (n < 1000000000L)
        {
            digits = 9;
        }
        else if (n < 10000000000L)
        {
            digits = 10;
        }
        else if (n < 100000000000L)
        {
            digits = 11;
        }
        else
        {
            digits = 12;
        }
        return digits;
    }
    public int getKeta(int n)
    {
        return getKeta((long)n);
    }
    public int getSign(int a)
    {
        int sign;
        if (a > 0)
        {
            sign = 1;
        }
        else if (a < 0)
        {
            sign = -1;
        }
        else
        {
            sign = 0;
        }
        return sign;
    }
    public int countBitByte(int bits)
    {
        // Only the low eight bits are counted, which is all a direction mask uses; for example, 17
        // gives 2.
        int count = 0;
        if (1 == (bits & 1))
        {
            count = count + 1;
        }
        if (2 == (bits & 2))
        {
            count = count + 1;
        }
        if (4 == (bits & 4))
        {
            count = count + 1;
        }
        if (8 == (bits & 8))
        {
            count = count + 1;
        }
        if (16 == (bits & 16))
        {
            count = count + 1;
        }
        if (32 == (bits & 32))
        {
            count = count + 1;
        }
        if (64 == (bits & 64))
        {
            count = count + 1;
        }
        if (128 == (bits & 128))
        {
            count = count + 1;
        }
        return count;
    }
    /// <summary>
    /// Hex digits of the magnitude, capped at 8; for example, 255 gives 2 and 256 gives 3.
    /// </summary>
    public int getKetaHex(long n)
    {
        if (n < 0)
        {
            n = -n;
        }
        int digits;
        if (n < 16L)
        {
            digits = 1;
        }
        else if (n < 256L)
        {
            digits = 2;
        }
        else if (n < 4096L)
        {
            digits = 3;
        }
        else if (n < 65536L)
        {
            digits = 4;
        }
        else if (n < 1048576L)
        {
            digits = 5;
        }
        else if (n < 16777216L)
        {
            digits = 6;
        }
        else if (n < 268435456L)
        {
            digits = 7;
        }
        else
        {
            digits = 8;
        }
        return digits;
    }
    public int pow_2(int n)
    {
        int value = 1;
        // Doubles the value n times, so n of 0 or less returns 1.
        while (true)
        {
            n += -1;
            if (n < 0)
            {
                break;
            }
            value = value * 2;
        }
        return value;
    }
    public int pow_2_8(int n)
    {
        int result;
        // Returns about 256 * 2^(n / 8). Whole octaves come from pow_2, and each remainder step
        // multiplies by a fraction near 2^(rest / 8), such as 239 / 169 for the square root of 2.
        // For example, n = 12 gives 512 * 239 / 169 = 724, close to 256 * 2^1.5.
        int baseValue = pow_2(n / 8) * 256;
        int rest = n % 8;
        if (1 == rest)
        {
            result = baseValue * 253 / 232;
        }
        else if (2 == rest)
        {
            result = baseValue * 44 / 37;
        }
        else if (3 == rest)
        {
            result = baseValue * 83 / 64;
        }
        else if (4 == rest)
        {
            result = baseValue * 239 / 169;
        }
        else if (5 == rest)
        {
            result = baseValue * 128 / 83;
        }
        else if (6 == rest)
        {
            result = baseValue * 37 / 22;
        }
        else if (7 == rest)
        {
            result = baseValue * 255 / 139;
        }
        else
        {
            result = baseValue;
        }
        return result;
    }
    public void setABit(sbyte[] asb, int ib, int d)
    {
        // Bit ib lives in byte ib / 8 at position ib % 8. The bit is cleared first and then ORed
        // with mask * d, so d must be 0 or 1; for example, ib = 10 touches mask 4 of byte 1.
        int index = ib / 8;
        int mask = 1 << ib % 8;
        asb[index] = (sbyte)(asb[index] & 255 - mask);
        asb[index] = (sbyte)(asb[index] | mask * d);
    }
    public void setSByteA(sbyte[] dest, J_String s)
    {
        sbyte[] bytes = s.getBytes();
        // Copies as many bytes as fit and zero-fills the rest; a string that fills the whole
        // buffer is left without a terminator, which m_strlen tolerates.
        for (int i = 0; i < dest.Length; i++)
        {
            if (i < bytes.Length)
            {
                dest[i] = bytes[i];
            }
            else
            {
                dest[i] = 0;
            }
        }
    }
    public sbyte[] toASBFromABit(sbyte[] asb, int i, int n)
    {
        // Expands n packed bytes starting at asb[i] into n * 8 entries of 0 or 1, lowest bit
        // first; for example, byte 5 becomes 1,0,1,0,0,0,0,0.
        sbyte[] result = new sbyte[n * 8];
        for (int k = 0; k < n; k++)
        {
            toASBFromBit(result, k * 8, asb[k + i]);
        }
        return result;
    }
    public void toASBFromBit(sbyte[] asb, int i, int bt)
    {
        for (int bit = 0; bit < 8; bit++)
        {
            asb[i + bit] = (sbyte)toBitFromByte(bt, bit);
        }
    }
    public int toBitFromByte(int bt, int i)
    {
        int mask = 1 << i;
        // Dividing the masked value by the mask gives exactly 0 or 1, even for bit 7 of a
        // sign-extended negative byte.
        return (bt & mask) / mask;
    }
    public J_String toString(sbyte[] str)
    {
        return new J_String(str, 0, m_strlen(str));
    }
    public readonly TUGrph m_tug = new TUGrph();
    public MainCanvas()
    {
        // These sizes are only starting values; setSaveAry later replaces every one of these
        // arrays with the ones held in the loaded save blocks.
        TUWnd2.init();
        m_sba = new sbyte[12];
        m_swa = new short[8];
        m_sdwa = new int[12];
        m_la = new long[5];
        m_sbaMapTyp = new sbyte[176 * 176];
        m_sbaMapPrm = new sbyte[176 * 176];
        m_sbaMapPr2 = new sbyte[176 * 176];
        m_sbaMapVal = new sbyte[176 * 176];
        RndMap = new short[176 * 176];
        Station.resize(0);
        Form.resize(0);
        Train.resize(0);
        Rail.resize(0);
        Bunki.init(128);
        BuyTrainClr = new int[28];
        LoginID = new sbyte[15];
        LoginPass = new sbyte[15];
        Plugin = new sbyte[2];
    }
    public unsafe void getPostHed(ref J_String header, sbyte* apl, sbyte* cmd, J_String prm)
    {
        TUFile.getPostHed(ref header, toString(LoginID), toString(LoginPass), new J_String(apl), new J_String(cmd), prm);
    }
    public int addPoint(int y, int x, int s)
    {
        int result;
        // A branch slot is reserved first, so a full table fails with -1 before any rail is split.
        int index = Bunki.addIndex();
        if (-1 == index)
        {
            result = -1;
        }
        else if (0 == s)
        {
            result = index;
        }
        else
        {
            // The branch is placed at the cell centre in R units (64 per cell, +32), and the rail
            // there is split before Bunki.add records the point.
            short ry = getRYfromMYC(y);
            short rx = getRXfromMXC(x);
            Rail.division(ry, rx);
            result = Bunki.add(ry, rx);
        }
        return result;
    }
    public void trainGetOff(int n, int st)
    {
        // Each train owns 16 passenger slots at n * 16 .. n * 16 + 15, kept packed from the front,
        // so the first empty slot ends the scan.
        for (int slot = 0; slot < 16; slot++)
        {
            int index = n * 16 + slot;
            int home = Train.m_aPaH[index];
            int office = Train.m_aPaO[index];
            if (home + office == 0)
            {
                return;
            }
            int from = Station.m_aSS[index];
            int dist = distance(from, st);
            // Passengers back at their boarding station leave without paying; their numbers are
            // taken back out of that station's demand counters, floored at 0, and the slot is
            // removed below.
            if (st == from)
            {
                Station.m_PDH[from] = Station.m_PDH[from] - home;
                if (0 > Station.m_PDH[from])
                {
                    Station.m_PDH[from] = 0;
                }
                Station.m_PDO[from] = Station.m_PDO[from] - office;
                if (0 > Station.m_PDO[from])
                {
                    Station.m_PDO[from] = 0;
                }
            }
            else
            {
                // Passengers stay on board until they are at least 6 cells from where they
                // boarded.
                if (dist < 6)
                {
                    continue;
                }
                int offHome = trainGetOff_main(st, 0, home);
                int offOffice = trainGetOff_main(st, 1, office);
                Train.m_aPaH[index] = (short)(Train.m_aPaH[index] - offHome);
                Train.m_aPaO[index] = (short)(Train.m_aPaO[index] - offOffice);
                // Home passengers raise home demand at their origin and office demand here, and
                // office passengers do the reverse; both stations' PTM counters rise by the number
                // who got off.
                Station.m_PTM[from] = Station.m_PTM[from] + (offHome + offOffice);
                Station.m_PTM[st] = Station.m_PTM[st] + (offHome + offOffice);
                Station.m_PDH[from] = Station.m_PDH[from] + offHome;
                Station.m_PDH[st] = Station.m_PDH[st] + offOffice;
                Station.m_PDO[from] = Station.m_PDO[from] + offOffice;
                Station.m_PDO[st] = Station.m_PDO[st] + offHome;
                // The fare is distance times the riders leaving, divided by 5; for example, 10
                // cells and 5 riders earn 10. Income records the fare scaled by 300000.
                int fare = dist * (offHome + offOffice) / 5;
                addFund(fare);
                Train.m_IncomeD[n] = Train.m_IncomeD[n] + fare * 300000;
                Train.m_IncomeM[n] = Train.m_IncomeM[n] + fare * 300000;
                Train.m_IncomeY[n] = Train.m_IncomeY[n] + fare * 300000;
                // A slot that still holds riders is kept; an emptied one falls through to the
                // compaction below.
                if (Train.m_aPaH[index] + Train.m_aPaO[index] > 0)
                {
                    continue;
                }
            }
            // Slots after this one shift down by one and the last is zeroed; slot is decremented
            // so the shifted-in slot is examined next, and the zeroed tail guarantees the scan
            // ends.
            for (int k = slot; k < 15; k++)
            {
                int cur = n * 16 + k;
                Station.m_aSS[cur] = Station.m_aSS[cur + 1];
                Train.m_aPaO[cur] = Train.m_aPaO[cur + 1];
                Train.m_aPaH[cur] = Train.m_aPaH[cur + 1];
            }
            Train.m_aPaO[n * 16 + 15] = 0;
            Train.m_aPaH[n * 16 + 15] = 0;
            slot = slot - 1;
        }
    }
    public int trainGetOff_main(int s, int t, int p)
    {
        int remain = p;
        int sy = Station.m_Y[s];
        int sx = Station.m_X[s];
        // Walks diamond rings of Manhattan radius 1..15 around the station. For each dy, dx = |dy|
        // - range reaches the left cell and -dx the mirrored right cell; for example, ring 1
        // visits (-1,0), (0,-1), (0,+1) and (+1,0). The number placed is returned once no riders
        // remain.
        for (int range = 1; range < 16; range++)
        {
            for (int dy = -range; dy <= range; dy++)
            {
                if (0 == remain)
                {
                    return p - remain;
                }
                int dx = abs(dy) - range;
                remain = remain - trainGetOff_main_main(sy + dy, sx + dx, range, t, remain);
                if (0 != dx && remain > 0)
                {
                    remain = remain - trainGetOff_main_main(sy + dy, sx - dx, range, t, remain);
                }
            }
        }
        return p - remain;
    }
    public int trainGetOff_main_main(int y, int x, int l, int pt, int pe)
    {
        int result;
        int typ = getMapTyp(y, x);
        int level = 0;
        int kind = -1;
        // Types 7..18 and 19..30 are two building families of twelve levels each; kind 0 is the
        // first family and kind 1 the second.
        if (typ >= 7 && typ <= 18)
        {
            kind = 0;
            level = typ - 7;
        }
        if (typ >= 19 && typ <= 30)
        {
            kind = 1;
            level = typ - 19;
        }
        if (-1 == kind)
        {
            // A road tile (type 5) takes a single office passenger; other non-building tiles take
            // none.
            if (5 == typ && 1 == pt)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        else
        {
            // Capacity grows with 2^level and shrinks with the tile's current load pr2 and with
            // ring distance l, divided by a random 128..159. For example, level 2, pr2 0, l = 1
            // and a roll of 140 give 400 * 15 / 140 = 42.
            int count = (100 - getMapPr2(y, x)) * pow_2(level);
            count = count * (16 - l) / (RND_get(32) + 128);
            if (count > pe)
            {
                count = pe;
            }
            // Passengers whose type matches the building family get only a sixteenth of the
            // capacity.
            if (kind == pt)
            {
                count = count / 16;
            }
            if (count <= 0)
            {
                result = 0;
            }
            else
            {
                // The tile's load rises by count * 8 / 2^level + 1, which lowers what it can take
                // next time; with 42 riders at level 2 this adds 85. renewPassenger lets the load
                // decay again each hour.
                addMapPr2(y, x, count * 8 / pow_2(level) + 1);
                result = count;
            }
        }
        return result;
    }
    public int[] advanceTrain_nextCount(int ms)
    {
        // Slot 0 returns the ms actually advanced and slots 1..count list the trains that reported
        // an event; each train is listed at most once per pass, so Train.size() + 1 slots always
        // suffice.
        int[] result = new int[1 + Train.size()];
        int count = 0;
        while (ms > 0)
        {
            // A step never crosses a multiple of 10000 ms of game time. For example, with the
            // clock at 23000 and ms = 15000 the first limit is 7000, and Train.researchNextCount
            // may shorten it further.
            int step = 10000 - (int)(m_la[0] % 10000L);
            int limit;
            if (step < ms)
            {
                limit = step;
            }
            else
            {
                limit = ms;
            }
            step = Train.researchNextCount(limit);
            ms -= step;
            m_la[0] += step;
            result[0] = result[0] + step;
            for (int n = 0; n < Train.size(); n++)
            {
                if (0 == Train.isArrange(n))
                {
                    continue;
                }
                int speed = Train.m_SP[n];
                // A negative speed is a countdown while the train stands; only when it lands
                // exactly on 0 does the train board passengers through takeTrain.
                if (speed < 0)
                {
                    Train.m_SP[n] = Train.m_SP[n] + step;
                    if (0 == Train.m_SP[n])
                    {
                        takeTrain(n);
                        count = 1 + count;
                        result[count] = n;
                    }
                    continue;
                }
                int accel = 0;
                int margin = Train.getMaxSP_um(n) - speed;
                // The running cost is 20 per ms, or 60 per ms while the train is still below its
                // top speed and accelerating.
                int cost = 20;
                if (margin > 0)
                {
                    accel = Train.getAcceleration(n);
                    cost = cost * 3;
                    int newSpeed;
                    if (Train.getMaxSP_um(n) < speed + accel * step)
                    {
                        newSpeed = Train.getMaxSP_um(n);
                    }
                    else
                    {
                        newSpeed = speed + accel * step;
                    }
                    Train.m_SP[n] = newSpeed;
                }
                // Distance follows constant acceleration from the old speed: speed * t + accel *
                // t^2 / 2, computed in long so large steps do not overflow int.
                if (0 != Train.advance(n, (long)speed * step + (long)accel * step * step / 2L))
                {
                    count = 1 + count;
                    result[count] = n;
                }
                m_la[2] = m_la[2] + cost * step;
                Train.m_IncomeD[n] = Train.m_IncomeD[n] - cost * step;
                Train.m_IncomeM[n] = Train.m_IncomeM[n] - cost * step;
                Train.m_IncomeY[n] = Train.m_IncomeY[n] - cost * step;
            }
            // The loop hands control back as soon as any train reports an event or the clock sits
            // on a 10000 ms boundary, so callers can react before time moves on.
            if (count > 0 || 0 == m_la[0] % 10000L)
            {
                break;
            }
        }
        return TUJLib.arrayresize(result, 1 + count);
    }
    public int advanceTrain_timeRequired(int v, int s)
    {
        int result;
        // Odd direction indices are the diagonals in getVX/getVY, and the odd-case constant is
        // about the square root of 2 times the other, matching the longer diagonal step; s must be
        // nonzero.
        if (1 == (v & 1))
        {
            result = 814587 / s;
        }
        else
        {
            result = 576000 / s;
        }
        return result;
    }
    public void buyTochi()
    {
        // selectRegion must run first: it turns every buyable cell in the rectangle into type 0
        // and recomputes m_sqwCost, which is then moved from the fund into assets.
        selectRegion(m_iFY, m_iFX, m_swa[4], m_swa[5], 0);
        m_la[3] = m_la[3] + m_sqwCost;
        addFund(-m_sqwCost);
    }
    public void sellTochi()
    {
        // Mode -3 turns the rectangle's type-0 cells into type 1 and prices them; the sale refunds
        // 95% of that price while the assets drop by the full amount.
        selectRegion(m_iFY, m_iFX, m_swa[4], m_swa[5], -3);
        m_la[3] = m_la[3] - m_sqwCost;
        addFund(m_sqwCost * 95L / 100L);
    }
    public byte buyTrain()
    {
        byte result;
        int cost = getCostTrain(m_iBuyTrain);
        // Affordability is checked against fund plus assets, not against the fund alone.
        if (m_la[1] + m_la[3] < cost)
        {
            result = 0;
        }
        else
        {
            // Assets rise by 80% of the price while the fund pays all of it.
            m_la[3] = m_la[3] + cost * 8 / 10;
            addFund(-cost);
            int number = m_iTrainC + m_iTrainS;
            int max;
            if (0 != isPlugin(2))
            {
                max = 1000;
            }
            else
            {
                max = 40;
            }
            int slot;
            // Takes the first slot that is either past the current train count or marked sold (-2
            // in its first rail entry, as written by sellTrain); isPlugin always returns 1, so the
            // limit is 1000.
            for (slot = 0; slot < max; slot++)
            {
                if (Train.size() <= slot || -2 == Train.m_aRN[slot * 2])
                {
                    break;
                }
            }
            if (slot == max)
            {
                result = 0;
            }
            else
            {
                if (Train.size() <= slot)
                {
                    Train.resize(slot + 1);
                }
                Train.m_n[slot] = (short)number;
                // -1 in the first rail entry marks a train that is bought but not yet placed.
                Train.m_aRN[slot * 2] = -1;
                Train.m_Typ[slot] = (sbyte)m_iBuyTrain;
                Train.m_Clr[slot] = BuyTrainClr[m_iBuyTrain];
                Train.m_IncomeD[slot] = 0;
                Train.m_IncomeM[slot] = 0;
                Train.m_IncomeY[slot] = 0;
                result = 1;
            }
        }
        return result;
    }
    public int getCostTrain(int n)
    {
        // Price doubles every two types; for example, type 0 gives 256 * 20000 / 256000 * 1000 =
        // 20000, type 1 gives 28000 and type 2 gives 40000.
        return (int)(pow_2_8(n * 4) * 20000L / 256000L * 1000L);
    }
    public void sellTrain(int n)
    {
        int cost = getCostTrain(Train.m_Typ[n]);
        // Selling removes 80% of the price from assets and refunds 70% to the fund, then marks the
        // slot -2 so buyTrain can reuse it.
        m_la[3] = m_la[3] - cost * 8 / 10;
        addFund(cost * 7 / 10);
        Train.m_aRN[n * 2] = -2;
    }
    public int checkAddPoint(int a, int b)
    {
        int result;
        // The two direction masks must not share bits; a | b equals a + b only when they are
        // disjoint.
        int iPnt = a | b;
        if (iPnt != a + b)
        {
            result = -1;
        }
        else
        {
            int line = 0;
            // The masks 17, 34, 68 and 136 are pairs of opposite direction bits (0 and 4, 1 and 5,
            // 2 and 6, 3 and 7). When more than one pair is present, the last one matched is taken
            // as the through line.
            if (17 == (iPnt & 17))
            {
                line = 17;
            }
            if (34 == (iPnt & 34))
            {
                line = 34;
            }
            if (68 == (iPnt & 68))
            {
                line = 68;
            }
            if (136 == (iPnt & 136))
            {
                line = 136;
            }
            if (0 == line)
            {
                result = -1;
            }
            else
            {
                // What remains must be exactly one bit, at most one axis step away from the line.
                // For example, a = 17 and b = 2 give 19, while b = 4 gives -1.
                int branch = iPnt - line;
                if (1 != countBitByte(branch))
                {
                    result = -1;
                }
                else if (getAngle(line, branch) > 1)
                {
                    result = -1;
                }
                else
                {
                    result = iPnt;
                }
            }
        }
        return result;
    }
    public int checkArrowKey()
    {
        if (m_sbaKey[0] == 1 || m_sbaKey[1] == 1 || m_sbaKey[2] == 1 || m_sbaKey[3] == 1)
        {
            // Any fresh arrow press rotates m_iArrow to the next direction present in the cursor
            // cell's rail mask.
            m_iArrow = nextVector(getMapPrm(m_swa[4], m_swa[5]), m_iArrow);
            repaint();
        }
        int result;
        if (m_sbaKey[4] == 1)
        {
            result = 1;
        }
        else if (m_sbaKey[5] == 1)
        {
            result = -1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    public int checkCursorKey()
    {
        int result;
        // m_sba[6] = 0 is the flat map mode and anything else the 3D mode.
        if (m_sba[6] == 0)
        {
            if (0 != (m_sbaKey[0] & 1))
            {
                // Key 0 raises the map row, which appears higher on screen because pixel Y is
                // flipped from map Y. When the cursor nears an edge, the view centre scrolls by 64
                // R units, one cell.
                if (m_swa[4] + 1 < 176)
                {
                    m_swa[4] = (short)(m_swa[4] + 1);
                    if (getCursorY(m_swa[4]) >= getHeight() - getFontSize() - m_iBlockSize)
                    {
                        m_swa[6] = (short)(m_swa[6] + 64);
                    }
                }
                m_iMsgWait = 0;
                repaint();
            }
            if (0 != (m_sbaKey[1] & 1))
            {
                if (m_swa[4] > 0)
                {
                    m_swa[4] = (short)(m_swa[4] - 1);
                    int top = m_sba[4] & 3;
                    top = top * (getFontSize() * 2);
                    if (getCursorY(m_swa[4]) < top + getFontSize())
                    {
                        m_swa[6] = (short)(m_swa[6] - 64);
                    }
                }
                m_iMsgWait = 0;
                repaint();
            }
            if (0 != (m_sbaKey[2] & 1))
            {
                if (m_swa[5] > 0)
                {
                    m_swa[5] = (short)(m_swa[5] - 1);
                    if (getCursorX(m_swa[5]) < m_iBlockSize)
                    {
                        m_swa[7] = (short)(m_swa[7] - 64);
                    }
                }
                m_iMsgWait = 0;
                repaint();
            }
            if (0 != (m_sbaKey[3] & 1))
            {
                if (m_swa[5] + 1 < 176)
                {
                    m_swa[5] = (short)(m_swa[5] + 1);
                    if (getCursorX(m_swa[5]) > getWidth() - m_iBlockSize * 2)
                    {
                        m_swa[7] = (short)(m_swa[7] + 64);
                    }
                }
                m_iMsgWait = 0;
                repaint();
            }
            if (0 != m_bMouseMove)
            {
                m_bMouseMove = 0;
                // Mouse Y is flipped before conversion, since screen coordinates here count up
                // from the bottom.
                m_swa[4] = (short)getMYfromSY(getHeight() - m_iMouseY - 1);
                m_swa[5] = (short)getMXfromSX(m_iMouseX);
                repaint();
            }
        }
        else
        {
            // In the 3D view the camera looks along +x +y, so each arrow moves the R-unit cursor
            // diagonally by twice the zoom step.
            if (0 != (m_sbaKey[0] & 1))
            {
                m_swa[2] = (short)(m_swa[2] + m_swa[1] * 2);
                m_swa[3] = (short)(m_swa[3] + m_swa[1] * 2);
                m_iMsgWait = 0;
                repaint();
            }
            if (0 != (m_sbaKey[1] & 1))
            {
                m_swa[2] = (short)(m_swa[2] - m_swa[1] * 2);
                m_swa[3] = (short)(m_swa[3] - m_swa[1] * 2);
                m_iMsgWait = 0;
                repaint();
            }
            if (0 != (m_sbaKey[2] & 1))
            {
                m_swa[2] = (short)(m_swa[2] + m_swa[1] * 2);
                m_swa[3] = (short)(m_swa[3] - m_swa[1] * 2);
                m_iMsgWait = 0;
                repaint();
            }
            if (0 != (m_sbaKey[3] & 1))
            {
                m_swa[2] = (short)(m_swa[2] - m_swa[1] * 2);
                m_swa[3] = (short)(m_swa[3] + m_swa[1] * 2);
                m_iMsgWait = 0;
                repaint();
            }
            if (0 > m_swa[2])
            {
                m_swa[2] = 0;
            }
            if (0 > m_swa[3])
            {
                m_swa[3] = 0;
            }
            // 11263 is 176 * 64 - 1, the last R unit on the map, so the derived cursor cell stays
            // within 0..175.
            if (11263 < m_swa[2])
            {
                m_swa[2] = 11263;
            }
            if (11263 < m_swa[3])
            {
                m_swa[3] = 11263;
            }
            m_swa[4] = (short)(m_swa[2] / 64);
            m_swa[5] = (short)(m_swa[3] / 64);
        }
        if (m_iMouseL > 1 && 0 != m_bCursorMap)
        {
            // While dragging, the view centre is the centre at press time plus the mouse movement
            // converted to R units. The Y and X deltas have opposite signs because screen Y runs
            // against map Y.
            int centerY = m_iMouseLRCY + (m_iMouseY - m_iMouseLY) * 64 / m_iBlockSize;
            int centerX = m_iMouseLRCX + (m_iMouseLX - m_iMouseX) * 64 / m_iBlockSize;
            if (m_swa[6] != centerY || m_swa[7] != centerX)
            {
                m_swa[6] = (short)centerY;
                m_swa[7] = (short)centerX;
                repaint();
            }
        }
        if (m_sbaKey[4] == 1 || 0 != isMouseClickL())
        {
            m_iMsgWait = 0;
            result = 1;
        }
        else if (m_sbaKey[5] == 1 || 1 == m_iMouseR)
        {
            m_iMsgWait = 0;
            result = -1;
        }
        else
        {
            checkFunctionKey();
            result = 0;
        }
        return result;
    }
    public int checkTrainListKey()
    {
        int result;
        int max = 40;
        if (0 != (m_sbaKey[0] & 1))
        {
            TUW_Text.swapColor(TUWnd.getText(m_iWndTrainList, m_iTrainC));
            int before = m_iTrainC;
            m_iTrainC = m_iTrainC - 1;
            if (before == 0)
            {
                m_iTrainC = 0;
                if (m_iTrainS > 0)
                {
                    m_iTrainS = m_iTrainS - 1;
                    putTrainList();
                }
            }
            TUWnd.swapTextColor(m_iWndTrainList, m_iTrainC);
            repaint();
        }
        if (0 != (m_sbaKey[1] & 1))
        {
            TUW_Text.swapColor(TUWnd.getText(m_iWndTrainList, m_iTrainC));
            m_iTrainC = 1 + m_iTrainC;
            // getText returning -1 means there is no row below; the list then scrolls while offset
            // plus row stays under 39.
            if (-1 == TUWnd.getText(m_iWndTrainList, m_iTrainC))
            {
                m_iTrainC = m_iTrainC - 1;
                if (m_iTrainS + m_iTrainC < max - 1)
                {
                    m_iTrainS = 1 + m_iTrainS;
                    putTrainList();
                }
            }
            TUWnd.swapTextColor(m_iWndTrainList, m_iTrainC);
            repaint();
        }
        if (0 != (m_sbaKey[2] & 1))
        {
            repaint();
        }
        if (0 != (m_sbaKey[3] & 1))
        {
            repaint();
        }
        if (m_sbaKey[4] == 1)
        {
            result = 1;
        }
        else if (m_sbaKey[5] == 1)
        {
            result = -1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    public int checkDiaKey(int iWnd)
    {
        if (0 != (m_sbaKey[2] & 1))
        {
            // A larger step is undone if it would drop below m_iDiaPF; a step of 1 wraps from
            // below 0 to 47.
            m_iDiaPos = m_iDiaPos - m_iDiaPS;
            if (m_iDiaPS > 1 && m_iDiaPos < m_iDiaPF)
            {
                m_iDiaPos = m_iDiaPos + m_iDiaPS;
            }
            if (1 == m_iDiaPS && m_iDiaPos < 0)
            {
                m_iDiaPos = 47;
            }
            repaint();
        }
        if (0 != (m_sbaKey[3] & 1))
        {
            m_iDiaPos = m_iDiaPos + m_iDiaPS;
            // Wrapping from 48 to 0 happens only when m_iDiaPF is -1; otherwise a position beyond
            // m_iDiaPF + 48 is undone.
            if (-1 == m_iDiaPF && m_iDiaPos == 48)
            {
                m_iDiaPos = 0;
            }
            if (m_iDiaPS > 1 && -1 != m_iDiaPF && m_iDiaPF <= m_iDiaPos - 48)
            {
                m_iDiaPos = m_iDiaPos - m_iDiaPS;
            }
            if (m_iDiaPF + 48 < m_iDiaPos)
            {
                m_iDiaPos = m_iDiaPos - m_iDiaPS;
            }
            repaint();
        }
        return checkWndKey(iWnd);
    }
    public byte isMouseClickL()
    {
        byte result;
        // A click counts only on release at the press position, and only once: checkWndKey sets
        // m_bMouseClick after acting on it.
        if (-1 == m_iMouseL && 0 == m_bMouseClick && m_iMouseLY == m_iMouseY && m_iMouseLX == m_iMouseX)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    public int checkWndKey(int iWnd)
    {
        int result;
        if (m_sbaKey[1] == 1)
        {
            TUWnd2.cmdDown(iWnd);
            repaint();
        }
        if (m_sbaKey[0] == 1)
        {
            TUWnd2.cmdUp(iWnd);
            repaint();
        }
        if (0 != m_bMouseMove)
        {
            m_bMouseMove = 0;
            if (0 != TUWnd2.cmdSet(iWnd, m_iMouseY, m_iMouseX))
            {
                repaint();
            }
        }
        // Each wheel notch moves the selection by one row and the counter is drained completely.
        for (; m_iMouseWheel > 0; m_iMouseWheel = m_iMouseWheel - 1)
        {
            TUWnd2.cmdUp(iWnd);
            repaint();
        }
        for (; m_iMouseWheel < 0; m_iMouseWheel = 1 + m_iMouseWheel)
        {
            TUWnd2.cmdDown(iWnd);
            repaint();
        }
        if (m_sbaKey[4] == 1 || 0 != isMouseClickL())
        {
            m_bMouseClick = 1;
            // Row + 1 on confirm and -(row + 1) on cancel, so row 0 is still distinguishable from
            // the 0 meaning no action.
            result = TUWnd2.m_ia2Pos[iWnd] + 1;
        }
        else if (m_sbaKey[5] == 1 || 1 == m_iMouseR)
        {
            result = -TUWnd2.m_ia2Pos[iWnd] - 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    public int checkYesNoKey(int iWnd, int bSub)
    {
        int result;
        // Up is honoured only when a sub-window is given; down is always honoured.
        if (0 != iWnd && 0 != (m_sbaKey[0] & 1) || 0 != (m_sbaKey[1] & 1))
        {
            if (0 != m_bBuyTrain && 0 != m_iBuyTrainClr)
            {
                // Colour selector 1, 2 and 3 maps to shift 2, 1 and 0, the red, green and blue
                // bytes read by getClrR/G/B. Each press moves that byte by 1 within 0..255 by
                // adding or subtracting 1 << shift * 8.
                int shift = 3 - m_iBuyTrainClr;
                int level = getByteFromInt(BuyTrainClr[m_iBuyTrain], shift);
                if (0 != (m_sbaKey[0] & 1))
                {
                    if (level < 255)
                    {
                        BuyTrainClr[m_iBuyTrain] = BuyTrainClr[m_iBuyTrain] + (1 << shift * 8);
                    }
                }
                else if (level > 0)
                {
                    BuyTrainClr[m_iBuyTrain] = BuyTrainClr[m_iBuyTrain] - (1 << shift * 8);
                }
            }
            else
            {
                // Leaving the yes/no row greys the unchosen option, and returning restores it;
                // other rows are highlighted in the caller's window at index m_iYesNoY + 2.
                if (0 == m_iYesNoY)
                {
                    TUWnd.swapTextColor(m_iWndYesNo, TUWnd2.m_ia2Pos[m_iWndYesNo]);
                    TUWnd.setTextFC(m_iWndYesNo, 1 - TUWnd2.m_ia2Pos[m_iWndYesNo], 6710886);
                }
                else
                {
                    TUWnd.swapTextColor(iWnd, m_iYesNoY + 2);
                }
                if (0 != (m_sbaKey[0] & 1))
                {
                    if (m_iYesNoY > -2)
                    {
                        m_iYesNoY = m_iYesNoY - 1;
                    }
                }
                else if (m_iYesNoY < 0)
                {
                    m_iYesNoY = 1 + m_iYesNoY;
                }
                if (0 == m_iYesNoY)
                {
                    TUWnd.setTextFC(m_iWndYesNo, 1 - TUWnd2.m_ia2Pos[m_iWndYesNo], 16777215);
                    TUWnd.swapTextColor(m_iWndYesNo, TUWnd2.m_ia2Pos[m_iWndYesNo]);
                }
                else
                {
                    TUWnd.swapTextColor(iWnd, m_iYesNoY + 2);
                }
            }
            repaint();
        }
        if (0 != (m_sbaKey[2] & 1) || 0 != (m_sbaKey[3] & 1))
        {
            // On the yes/no row, left or right toggles between the two options 0 and 1.
            if (0 == m_iYesNoY)
            {
                TUWnd.swapTextColor(m_iWndYesNo, TUWnd2.m_ia2Pos[m_iWndYesNo]);
                TUWnd2.m_ia2Pos[m_iWndYesNo] = 1 - TUWnd2.m_ia2Pos[m_iWndYesNo];
                TUWnd.swapTextColor(m_iWndYesNo, TUWnd2.m_ia2Pos[m_iWndYesNo]);
            }
            else if (m_iYesNoY == -1)
            {
                // Row -1 in purchase mode picks which colour byte to edit (0 = none, 1..3); row -2
                // picks the train type 0..24.
                if (0 != m_bBuyTrain)
                {
                    if (0 != (m_sbaKey[2] & 1))
                    {
                        if (m_iBuyTrainClr > 0)
                        {
                            m_iBuyTrainClr = m_iBuyTrainClr - 1;
                        }
                    }
                    else if (m_iBuyTrainClr < 3)
                    {
                        m_iBuyTrainClr = 1 + m_iBuyTrainClr;
                    }
                }
            }
            else if (0 != m_bBuyTrain)
            {
                if (0 != (m_sbaKey[2] & 1))
                {
                    if (m_iBuyTrain > 0)
                    {
                        m_iBuyTrain = m_iBuyTrain - 1;
                    }
                }
                else if (m_iBuyTrain < 24)
                {
                    m_iBuyTrain = 1 + m_iBuyTrain;
                }
            }
            repaint();
        }
        if (0 != m_bMouseMove)
        {
            m_bMouseMove = 0;
            if (0 != iWnd && 0 != TUWnd2.cmdSet(iWnd, m_iMouseY, m_iMouseX))
            {
                repaint();
            }
            if (0 != TUWnd2.cmdSet(m_iWndYesNo, m_iMouseY, m_iMouseX))
            {
                repaint();
            }
        }
        if (m_sbaKey[4] == 1 || 0 != isMouseClickL())
        {
            m_iBuyTrainClr = 0;
            if (0 == m_iYesNoY)
            {
                TUWnd.swapTextColor(m_iWndYesNo, TUWnd2.m_ia2Pos[m_iWndYesNo]);
            }
            else
            {
                // From a sub-row with bSub = 0, the choice is returned without closing the dialog;
                // with bSub set, only option 0 closes it and the other option returns 0.
                if (0 == bSub)
                {
                    return TUWnd2.m_ia2Pos[m_iWndYesNo] + 1;
                }
                TUWnd.swapTextColor(iWnd, m_iYesNoY + 2);
                if (0 != TUWnd2.m_ia2Pos[m_iWndYesNo])
                {
                    return 0;
                }
                TUWnd.setTextFC(m_iWndYesNo, 1 - TUWnd2.m_ia2Pos[m_iWndYesNo], 16777215);
                m_iYesNoY = 0;
            }
            m_bYesNo = 0;
            result = TUWnd2.m_ia2Pos[m_iWndYesNo] + 1;
        }
        else if (m_sbaKey[5] == 1 || 1 == m_iMouseR)
        {
            if (0 == m_iYesNoY)
            {
                TUWnd.swapTextColor(m_iWndYesNo, TUWnd2.m_ia2Pos[m_iWndYesNo]);
            }
            else
            {
                TUWnd.swapTextColor(iWnd, m_iYesNoY + 2);
                TUWnd.setTextFC(m_iWndYesNo, 1 - TUWnd2.m_ia2Pos[m_iWndYesNo], 16777215);
                if (0 != bSub)
                {
                    m_iYesNoY = 0;
                }
            }
            // Cancel closes both the dialog and train purchase mode.
            m_bBuyTrain = 0;
            m_bYesNo = 0;
            result = -TUWnd2.m_ia2Pos[m_iWndYesNo] - 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    public void constructRail()
    {
        // Flag 1 builds the rail planned from the anchor toward the cursor, while putPlan passes 0
        // to preview the same route; m_sqwCost is charged as extendRail leaves it.
        extendRail(TUJLib.getAngle8(m_swa[4] - m_iFY, m_swa[5] - m_iFX), 1);
        addFund(-m_sqwCost);
        saveAuto();
    }
    public int constructStation()
    {
        int result;
        int y = m_swa[4];
        int x = m_swa[5];
        // Station.add returns -1 when no station can be placed, and the map is then left
        // untouched.
        int index = Station.add(y, x);
        if (index == -1)
        {
            result = -1;
        }
        else
        {
            setRailForm(index);
            // Land is bought at its value unless the cell is already type 0, which buyTochi
            // produces.
            if (0 != getMapTyp(y, x))
            {
                int value = getLandValue(y, x);
                m_la[3] = m_la[3] + value;
                addFund(-value);
            }
            // The station cell stores its index as prm, which develop reads back; assets rise by
            // 16000 while the fund pays 20000.
            setMapTyp(y, x, 6, index);
            m_la[3] = m_la[3] + 16000L;
            addFund(-20000L);
            // Adjacent rail cells relink their pr2 to the new station.
            changeRailPr2(y - 1, x);
            changeRailPr2(1 + y, x);
            changeRailPr2(y, x - 1);
            changeRailPr2(y, 1 + x);
            result = index;
        }
        return result;
    }
    public void changeRailPr2(int y, int x)
    {
        if (4 == getMapTyp(y, x))
        {
            setMapPr2(y, x, searchStationNeighbor(y, x));
        }
    }
    public void createMap()
    {
        for (int y = 0; y < 176; y++)
        {
            for (int x = 0; x < 176; x++)
            {
                // The whole map starts as type 2 with land value 0.
                setMapTyp(y, x, 2);
                m_sbaMapVal[y * 176 + x] = 0;
            }
        }
        // Two seeds of type 3 are dropped in the 64 by 64 corner block.
        m_sbaMapTyp[RND_get(64) * 176 + RND_get(64)] = 3;
        m_sbaMapTyp[RND_get(64) * 176 + RND_get(64)] = 3;
        int grown = 0;
        // Each full pass converts type-2 cells next to type 3 with a chance of 1/8 per matching
        // neighbour. The count is only checked after a whole pass, so it usually ends somewhat
        // above 500.
        while (grown < 500)
        {
            for (int y = 0; y < 176; y++)
            {
                for (int x = 0; x < 176; x++)
                {
                    if (2 != getMapTyp(y, x))
                    {
                        continue;
                    }
                    if (3 == getMapTyp(y - 1, x) && 0 == RND_get(8) || (3 == getMapTyp(1 + y, x) && 0 == RND_get(8) || (3 == getMapTyp(y, x - 1) && 0 == RND_get(8) || 3 == getMapTyp(y, 1 + x) && 0 == RND_get(8))))
                    {
                        setMapTyp(y, x, 3);
                        grown = 1 + grown;
                    }
                }
            }
        }
        int planted = 0;
        // 400 more scattered type-3 seeds, then a second growth phase of at least 1000 cells.
        while (planted < 400)
        {
            int y = RND_get(176);
            int x = RND_get(176);
            if (2 == getMapTyp(y, x))
            {
                setMapTyp(y, x, 3);
                planted = 1 + planted;
            }
        }
        int spread = 0;
        while (spread < 1000)
        {
            for (int y = 0; y < 176; y++)
            {
                for (int x = 0; x < 176; x++)
                {
                    if (2 != getMapTyp(y, x))
                    {
                        continue;
                    }
                    if (3 == getMapTyp(y - 1, x) && 0 == RND_get(8) || (3 == getMapTyp(1 + y, x) && 0 == RND_get(8) || (3 == getMapTyp(y, x - 1) && 0 == RND_get(8) || 3 == getMapTyp(y, 1 + x) && 0 == RND_get(8))))
                    {
                        setMapTyp(y, x, 3);
                        spread = 1 + spread;
                    }
                }
            }
        }
        int houses = 0;
        while (houses < 128)
        {
            // Centres lie in 6..131, and each tries four cells in its 3 by 3 block. RND_get(5) / 4
            // is 1 only for a roll of 4, so about one building in five starts at type 8 instead of
            // 7.
            int cy = RND_get(126) + 6;
            int cx = RND_get(126) + 6;
            for (int k = 0; k < 4; k++)
            {
                int y = cy + RND_get(3) - 1;
                int x = cx + RND_get(3) - 1;
                if (2 == getMapTyp(y, x))
                {
                    setMapTyp(y, x, RND_get(5) / 4 + 7);
                    houses = 1 + houses;
                }
            }
        }
        int offices = 0;
        while (offices < 48)
        {
            int y = RND_get(122) + 8;
            int x = RND_get(122) + 8;
            if (2 == getMapTyp(y, x))
            {
                // Type 19 or 20 (rolls 3 and 4 give 20) is placed only next to a cell of type 7 or
                // more.
                if (getMapTyp(y - 1, x) >= 7 || getMapTyp(1 + y, x) >= 7 || getMapTyp(y, x - 1) >= 7 || getMapTyp(y, 1 + x) >= 7)
                {
                    setMapTyp(y, x, RND_get(5) / 3 + 19);
                    offices = 1 + offices;
                }
            }
        }
        Rail.resize(0);
        // Cell indices run up to 30975, which still fits a short.
        for (int i = 0; i < RndMap.Length; i++)
        {
            RndMap[i] = (short)i;
        }
        // Each entry is swapped with a random position, giving the scattered visiting order
        // develop relies on.
        for (int i = 0; i < RndMap.Length; i++)
        {
            short swap = RndMap[i];
            int other = RND_get(RndMap.Length);
            RndMap[i] = RndMap[other];
            RndMap[other] = swap;
        }
    }
    public Group createGroup_main(int no, int[] ia, int clr)
    {
        // One shape list feeds both primitives: the triangle faces go to one and the quad faces to
        // the other, and a kind with none of one shape gets null there, which is left out of the
        // group.
        m_praBuilding[no * 2] = createPrimitive(ia, clr, 3);
        m_praBuilding[no * 2 + 1] = createPrimitive(ia, clr, 4);
        Group result = new Group();
        if (null != m_praBuilding[no * 2])
        {
            result.addElement(m_praBuilding[no * 2]);
        }
        if (null != m_praBuilding[no * 2 + 1])
        {
            result.addElement(m_praBuilding[no * 2 + 1]);
        }
        return result;
    }
    public Primitive createPrimitive(int[] ia, int clr, int type)
    {
        Primitive result;
        int corners;
        if (3 == type)
        {
            corners = 3;
        }
        else
        {
            corners = 4;
        }
        int count = 0;
        int pos = 0;
        // The list is packed as a corner count followed by that many x,y,z triples; for example,
        // [3, nine ints, 4, twelve ints] holds one triangle and one quad. A first pass counts
        // matching faces by skipping count * 3 + 1 ints per face.
        while (pos < ia.Length)
        {
            if (ia[pos] == corners)
            {
                count = 1 + count;
            }
            pos = pos + ia[pos] * 3 + 1;
        }
        if (0 == count)
        {
            result = null;
        }
        else
        {
            result = new Primitive(type, 2560, count);
            int[] vertices = result.getVertexArray();
            int[] colors = result.getColorArray();
            int index = 0;
            int face = 0;
            while (index < ia.Length)
            {
                if (ia[index] != corners)
                {
                    index = index + ia[index] * 3 + 1;
                    continue;
                }
                // Matching faces are copied back to back, and each gets the same colour.
                for (int i = face * corners * 3; i < (1 + face) * corners * 3; i++)
                {
                    index = index + 1;
                    vertices[i] = ia[index];
                }
                colors[face] = clr;
                face = 1 + face;
                index = index + 1;
            }
            createNormalArray(result);
        }
        return result;
    }
    public Vector3D createNormalArray(int[] ia, int idx)
    {
        // The normal is the cross product of the edges from vertex 0 to vertices 1 and 2.
        Vector3D first = new Vector3D(ia[idx + 3] - ia[idx], ia[idx + 4] - ia[idx + 1], ia[idx + 5] - ia[idx + 2]);
        Vector3D second = new Vector3D(ia[idx + 6] - ia[idx], ia[idx + 7] - ia[idx + 1], ia[idx + 8] - ia[idx + 2]);
        first.cross(second);
        return first;
    }
    public void createNormalArray(Primitive pr)
    {
        // Faces are 9 ints for triangles and 12 for quads, and only the first three vertices of
        // each feed the normal. Normals are scaled by 4096 to fixed point before being normalised.
        int stride = 12;
        if (pr.getPrimitiveType() == 3)
        {
            stride = 9;
        }
        int[] normals = pr.getNormalArray();
        for (int face = 0; face < pr.size(); face++)
        {
            Vector3D normal = createNormalArray(pr.getVertexArray(), face * stride);
            normals[face * 3] = (int)(normal.getX() * 4096d);
            normals[face * 3 + 1] = (int)(normal.getY() * 4096d);
            normals[face * 3 + 2] = (int)(normal.getZ() * 4096d);
            Primitive.normalize(normals, face * 3);
        }
    }
    public void develop()
    {
        for (int st = 0; st < Station.size(); st++)
        {
            // A Y of -1 marks a removed station.
            if (Station.m_Y[st] == -1)
            {
                continue;
            }
            int office = 0;
            int range = 256;
            int bonus = 0;
            int demand = Station.m_PDH[st];
            // Office mode applies when office demand is higher; it then uses half that demand, a
            // radius of 128 and a -1 size bonus, against 256 for homes.
            if (Station.m_PDH[st] < Station.m_PDO[st])
            {
                office = 1;
                demand = Station.m_PDO[st] / 2;
                bonus = -1;
                range = 128;
            }
            if (demand < 5)
            {
                continue;
            }
            // Offsets are a product of two rolls over 4096 with a random sign, so they cluster
            // near the station: at most 15 cells for homes and 3 for offices.
            int dy = RND_get(range) * RND_get(range) / 4096 * (RND_get(2) * 2 - 1);
            int dx = RND_get(range) * RND_get(range) / 4096 * (RND_get(2) * 2 - 1);
            int y = dy + Station.m_Y[st];
            int x = dx + Station.m_X[st];
            int resist = eviction(y, x);
            if (office == 1)
            {
                // The bonus penalty is lifted next to any cell of type 19 or more, and demand
                // doubles for each neighbour of type 20 or more.
                if (getMapTyp(y - 1, x) >= 19)
                {
                    bonus = 0;
                }
                if (getMapTyp(1 + y, x) >= 19)
                {
                    bonus = 0;
                }
                if (getMapTyp(y, x - 1) >= 19)
                {
                    bonus = 0;
                }
                if (getMapTyp(y, 1 + x) >= 19)
                {
                    bonus = 0;
                }
                if (getMapTyp(y - 1, x) >= 20)
                {
                    demand = demand * 2;
                }
                if (getMapTyp(1 + y, x) >= 20)
                {
                    demand = demand * 2;
                }
                if (getMapTyp(y, x - 1) >= 20)
                {
                    demand = demand * 2;
                }
                if (getMapTyp(y, 1 + x) >= 20)
                {
                    demand = demand * 2;
                }
            }
            // Roads beside the cell shorten the effective distance: 0 roads give a factor of 5, 1
            // gives 2, and 2 or more give 1.
            int roadFactor = 5 / (getRoadNeighbor(y, x) + 1);
            // This cap keeps demand * 500 + demand * 250 within int.
            if (demand > 2863311)
            {
                demand = 2863311;
            }
            int size = Math.sqrt(Math.sqrt(RND_get(demand * 500) + demand * 250)) / (abs(dy) * roadFactor + 5 + abs(dx) * roadFactor) - resist + bonus;
            // Growth is skipped when the size is below 1, or when it is below the eviction
            // resistance of a cell that is not type 3.
            if (size < 1 || size < resist && 3 != getMapTyp(y, x))
            {
                continue;
            }
            if (size >= 12)
            {
                size = 12;
            }
            if (0 == office)
            {
                Station.m_PDH[st] = 0;
            }
            else
            {
                Station.m_PDO[st] = 0;
            }
            // Size 1..12 becomes type 7..18 for homes or 19..30 for offices; for example, a home
            // of size 3 becomes type 9. The demand used is reset to 0.
            setMapTyp(y, x, size - 1 + office * 12 + 7);
            setMapPrm(y, x, 0);
        }
        for (int k = 0; k < 16; k++)
        {
            int yx = RndMap[m_swa[0]];
            int y = yx / 176;
            int x = yx % 176;
            // Station cells move their land value 1 step per visit toward the square root of the
            // station's PLM, capped at 127.
            if (6 == m_sbaMapTyp[yx])
            {
                int st = m_sbaMapPrm[yx];
                if (m_sbaMapVal[yx] < Math.sqrt(Station.m_PLM[st]) && m_sbaMapVal[yx] < 127)
                {
                    addMapVal(yx, 1);
                }
                else
                {
                    addMapVal(yx, -1);
                }
            }
            else
            {
                // Other cells rise to the highest neighbour value minus 2, or minus 1 on roads, so
                // value spreads outward from stations and fades with distance.
                int value = searchNeiLandVal(yx) - 1;
                if (5 != m_sbaMapTyp[yx])
                {
                    value = value - 1;
                }
                if (m_sbaMapVal[yx] < value)
                {
                    setMapVal(yx, value);
                }
                int road = getRoadExtends(yx);
                // A cell with value above 1 that lines up with an adjacent road, a station-linked
                // rail or a rail beyond a station becomes road on that axis.
                if (0 != road && m_sbaMapVal[yx] > 1)
                {
                    setMapTyp(y, x, 5, road);
                }
            }
            // Sixteen cells per call; the cursor wraps at the end of RndMap.
            m_swa[0] = (short)(m_swa[0] + 1);
            if (RndMap.Length == m_swa[0])
            {
                m_swa[0] = 0;
            }
        }
    }
    public int searchNeiLandVal(int yx)
    {
        int y = yx / 176;
        int x = yx % 176;
        int max = -1;
        int value = getMapVal(y - 1, x);
        if (max < value)
        {
            max = value;
        }
        value = getMapVal(y + 1, x);
        if (max < value)
        {
            max = value;
        }
        value = getMapVal(y, x - 1);
        if (max < value)
        {
            max = value;
        }
        value = getMapVal(y, 1 + x);
        if (max < value)
        {
            max = value;
        }
        return max;
    }
    public int diffVector(int a, int b)
    {
        // Circular distance between two of the eight direction indices; for example, 1 and 7 are 2
        // apart.
        int diff = abs(a - b);
        int result;
        if (diff < 4)
        {
            result = diff;
        }
        else
        {
            result = 8 - diff;
        }
        return result;
    }
    public int distance(int a, int b)
    {
        int dy = Station.m_Y[a] - Station.m_Y[b];
        int dx = Station.m_X[a] - Station.m_X[b];
        // Straight-line distance in cells between the two stations.
        int result = Math.sqrt(dy * dy + dx * dx);
        return result;
    }
    public void drawArrow()
    {
        int half = (m_iBlockSize + 1) / 2;
        int vy = getVY(m_iArrow);
        int vx = getVX(m_iArrow);
        // py is a pixel row counted from the top, so the tip moves against vy. Diagonal arrows are
        // shrunk to 2/3 so they look as long as straight ones.
        int py = getPYfromMY_AY() - half;
        int sx = getSXfromMX_AX() + half;
        int[] ys = new int[3];
        int[] xs = new int[3];
        if (abs(vy) + abs(vx) == 2)
        {
            half = half * 2 / 3;
        }
        ys[0] = py - vy * half;
        xs[0] = sx + vx * half;
        // The base sits about a half-cell behind the tip, and its two corners spread across the
        // direction.
        py = py + vy * (half - 1);
        sx = sx - vx * (half - 1);
        xs[1] = sx + vy * half / 2;
        ys[1] = py + vx * half / 2;
        xs[2] = sx - vy * half / 2;
        ys[2] = py - vx * half / 2;
        m_tug.setColor(16711680);
        m_tug.m_g.fillPolygon(xs, ys, 3);
    }
    public int eviction(int y, int x)
    {
        int result;
        int typ = getMapTyp(y, x);
        if (-1 == typ)
        {
            // An off-map cell (-1), or one of type 0, 4, 5 or 6, returns int.MaxValue, so
            // develop's size can never beat it.
            result = int.MaxValue;
        }
        else
        {
            switch (typ)
            {
            case 4:
            case 5:
            case 6:
            case 0:
                result = int.MaxValue;
                break;
            case 2:
            case 1:
                result = 0;
                break;
            case 3:
                result = 2;
                break;
            default:
                int level;
                if (typ < 19)
                {
                    level = pow_2(typ - 7);
                }
                else
                {
                    level = pow_2(typ - 19);
                }
                // Buildings resist twice 2^level; for example, type 10 (level 3) gives 16.
                result = level * 2;
                break;
            }
        }
        return result;
    }
    public int getAngle(int pa, int pb)
    {
        int result;
        // Axis difference over four axes with wraparound; for example, axes 0 and 3 are 1 apart.
        int diff = abs(getDirection(pa) - getDirection(pb));
        if (diff < 2)
        {
            result = diff;
        }
        else
        {
            result = 4 - diff;
        }
        return result;
    }
    public int getClrR(int c)
    {
        return getByteFromInt(c, 2);
    }
    public int getClrG(int c)
    {
        return getByteFromInt(c, 1);
    }
    public int getClrB(int c)
    {
        return getByteFromInt(c, 0);
    }
    public int getByteFromInt(int v, int n)
    {
        int result;
        if (n == 0)
        {
            result = v & 255;
        }
        else if (n == 1)
        {
            result = v >> 8 & 255;
        }
        else
        {
            // Index 2 is not masked, so any bits above the third byte come back with it.
            result = v >> 16;
        }
        return result;
    }
    /// <summary>
    /// One map cell is 18432000000 units and one R unit is 288000000, 64 to a cell. getUfM returns
    /// a cell's centre, for example 2 gives 46080000000, and getRfU rounds to the nearest R unit.
    /// </summary>
    public int getMfU(long a)
    {
        return (int)((a + 626065408L) / 18432000000L);
    }
    public int getRfU(long a)
    {
        return (int)((a + 144000000L) / 288000000L);
    }
    public long getUfM(int a)
    {
        return a * 1152L * 1000L * 1000L * 16L + 9216000000L;
    }
    public long getUfR(int a)
    {
        return a * 1152L * 1000L * 250L;
    }
    public int getMYfromSY(int y)
    {
        return getMYfromRY(getRYfromSY(y));
    }
    public int getMYfromRY(int y)
    {
        return y / 64;
    }
    /// <summary>
    /// Screen Y counts up from the bottom: the pixel offset from mid-screen is scaled to R units
    /// and added to the view centre m_swa[6].
    /// </summary>
    public int getRYfromSY(int y)
    {
        y = y - getHeight() / 2;
        y = y * 64 / m_iBlockSize;
        return y + m_swa[6];
    }
    public short getRYfromMY(int y)
    {
        return (short)(y * 64);
    }
    public short getRYfromMYC(int y)
    {
        return (short)(getRYfromMY(y) + 32);
    }
    public int getSYfromMY(int y)
    {
        return getSYfromRY(y * 64);
    }
    /// <summary>
    /// Pixel rows count down from the top. For example, with a height of 480, a block size of 8 and
    /// a centre of 640 R units, map row 11 is R 704, screen Y 248 and pixel row 231.
    /// </summary>
    public int getPYfromMY(int y)
    {
        return getHeight() - getSYfromMY(y) - 1;
    }
    public int getPYfromMY_AY()
    {
        return getPYfromMY(m_swa[4]);
    }
    public int getSYfromRY(int y)
    {
        y = y - m_swa[6];
        y = y * m_iBlockSize / 64;
        return y + getHeight() / 2;
    }
    public int getPYfromRY(int y)
    {
        return getHeight() - getSYfromRY(y);
    }
    public int getMXfromSX(int x)
    {
        return getMXfromRX(getRXfromSX(x));
    }
    public int getMXfromRX(int x)
    {
        return x / 64;
    }
    public int getRXfromSX(int x)
    {
        x = x - getWidth() / 2;
        x = x * 64 / m_iBlockSize;
        return x + m_swa[7];
    }
    public short getRXfromMX(int x)
    {
        return (short)(x * 64);
    }
    public short getRXfromMXC(int x)
    {
        return (short)(getRXfromMX(x) + 32);
    }
    public int getSXfromMX(int x)
    {
        return getSXfromRX(x * 64);
    }
    public int getSXfromMX_AX()
    {
        return getSXfromMX(m_swa[5]);
    }
    public int getSXfromRX(int x)
    {
        x = x - m_swa[7];
        x = x * m_iBlockSize / 64;
        return x + getWidth() / 2;
    }
    public int getDiaTime()
    {
        // Half-hour slot of the day, 0..47; for example, 9:30 gives 19.
        return (int)(m_la[0] / 1000L / 60L / 30L % 48L);
    }
    public int getDirection(int p)
    {
        int result;
        // The first pair found decides; a mask with none of the low eight bits falls back to axis
        // 0.
        if (0 != (p & 17))
        {
            result = 0;
        }
        else if (0 != (p & 34))
        {
            result = 1;
        }
        else if (0 != (p & 68))
        {
            result = 2;
        }
        else if (0 != (p & 136))
        {
            result = 3;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    public DJFont getDJFont()
    {
        DJFont result;
        if (0 == m_sba[11] || m_iState < 11)
        {
            result = m_fontM;
        }
        else if (m_sba[11] == 1)
        {
            result = m_fontS;
        }
        else
        {
            result = m_fontT;
        }
        return result;
    }
    public int getFontSize()
    {
        return getDJFont().getHeight();
    }
    public int getHour(int ams)
    {
        // Whole hours since clock zero, not wrapped at 24.
        return (int)((m_la[0] + ams) / 1000L / 60L / 60L);
    }
    public int getHour()
    {
        return getHour(0);
    }
    public int getLandValue(int y, int x)
    {
        return getLandValue(getMapVal(y, x));
    }
    public int getLandValue(int v)
    {
        // Doubles every 8 value steps; value 0 costs 64 and value 8 costs 128.
        return pow_2_8(v) / 4;
    }
    public int getTextWidth()
    {
        // Screen width in half-font-height units; getTimeString_main switches to the shorter date
        // form below 23.
        return getWidth() * 2 / getFontSize();
    }
    public int getVector(int d)
    {
        int result;
        // Index 0..7 of the lowest set direction bit, or -1 when no direction bit is set.
        if (0 != (d & 1))
        {
            result = 0;
        }
        else if (0 != (d & 2))
        {
            result = 1;
        }
        else if (0 != (d & 4))
        {
            result = 2;
        }
        else if (0 != (d & 8))
        {
            result = 3;
        }
        else if (0 != (d & 16))
        {
            result = 4;
        }
        else if (0 != (d & 32))
        {
            result = 5;
        }
        else if (0 != (d & 64))
        {
            result = 6;
        }
        else if (0 != (d & 128))
        {
            result = 7;
        }
        else
        {
            result = -1;
        }
        return result;
    }
    public int getVectorDiff(int v, int w)
    {
        int diff = abs(v - w);
        if (diff > 4)
        {
            diff = 8 - diff;
        }
        return diff;
    }
    public int getVectorDiffFromD(int a, int b)
    {
        return getVectorDiff(getVector(a), getVector(b));
    }
    public int getMapPrm(int y, int x)
    {
        int result;
        // Off-map reads give -1, the same as a stored -1, which several callers use as "no
        // station".
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            result = -1;
        }
        else
        {
            result = m_sbaMapPrm[y * 176 + x];
        }
        return result;
    }
    public int getMapPr2(int y, int x)
    {
        int result;
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            result = -1;
        }
        else
        {
            result = m_sbaMapPr2[y * 176 + x];
        }
        return result;
    }
    public int getMapVal(int y, int x)
    {
        int result;
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            result = -1;
        }
        else
        {
            result = m_sbaMapVal[y * 176 + x];
        }
        return result;
    }
    public int getMapTrain(int y, int x)
    {
        for (int n = 0; n < Train.size(); n++)
        {
            // Only each train's first car, entry n * 2, is matched.
            if (Train.m_aMY[n * 2] == y && Train.m_aMX[n * 2] == x)
            {
                return n;
            }
        }
        return -1;
    }
    public int getMapTyp(int y, int x)
    {
        int result;
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            result = -1;
        }
        else
        {
            result = m_sbaMapTyp[y * 176 + x];
        }
        return result;
    }
    public int getRoadExtends(int yx)
    {
        int typ = m_sbaMapTyp[yx];
        int prm = m_sbaMapPrm[yx];
        int result;
        switch (typ)
        {
        case 4:
        case 6:
            result = 0;
            break;
        case 5:
            // 85 is 17 | 68, a road that already runs on both axes, so it cannot extend.
            if (prm == 85)
            {
                result = 0;
            }
            else
            {
                result = getRoadExtends_main(yx, -1, 0) | getRoadExtends_main(yx, 1, 0) | getRoadExtends_main(yx, 0, -1) | getRoadExtends_main(yx, 0, 1);
            }
            break;
        default:
            result = getRoadExtends_main(yx, -1, 0) | getRoadExtends_main(yx, 1, 0) | getRoadExtends_main(yx, 0, -1) | getRoadExtends_main(yx, 0, 1);
            break;
        }
        return result;
    }
    public int getRoadExtends_main(int yx, int w, int v)
    {
        int y = yx / 176 + w;
        int x = yx % 176 + v;
        int typ = getMapTyp(y, x);
        int prm = getMapPrm(y, x);
        // A road neighbour extends along the probe axis: 17 for a vertical probe and 68 for a
        // horizontal one.
        if (5 == typ)
        {
            if (0 != (prm & 17) && v == 0)
            {
                return 17;
            }
            if (0 != (prm & 68) && w == 0)
            {
                return 68;
            }
        }
        int result;
        // A rail cell linked to a station through pr2 also extends the road along the probe axis.
        if (4 == typ && getMapPr2(y, x) != -1)
        {
            if (v == 0)
            {
                result = 17;
            }
            else
            {
                result = 68;
            }
        }
        else if (6 != typ)
        {
            result = 0;
        }
        else
        {
            y = y + w;
            x = x + v;
            if (4 != getMapTyp(y, x))
            {
                result = 0;
            }
            else if (-1 == getMapPr2(y, x))
            {
                result = 0;
            }
            else if (v == 0)
            {
                result = 17;
            }
            else
            {
                result = 68;
            }
        }
        return result;
    }
    public int getRoadNeighbor(int y, int x)
    {
        int count = 0;
        // Counts road neighbours lying across the offset: cells above and below on axis 68, and
        // cells left and right on axis 17.
        if (5 == getMapTyp(y - 1, x) && 68 == getMapPrm(y - 1, x))
        {
            count = count + 1;
        }
        if (5 == getMapTyp(1 + y, x) && 68 == getMapPrm(1 + y, x))
        {
            count = count + 1;
        }
        if (5 == getMapTyp(y, x - 1) && 17 == getMapPrm(y, x - 1))
        {
            count = count + 1;
        }
        if (5 == getMapTyp(y, 1 + x) && 17 == getMapPrm(y, 1 + x))
        {
            count = count + 1;
        }
        return count;
    }
    public int getRRate()
    {
        int rate;
        // Refresh interval in ms for each option 0..5; any other value gives 1000.
        switch (m_sba[10])
        {
        case 0:
            rate = 16;
            break;
        case 1:
            rate = 20;
            break;
        case 2:
            rate = 40;
            break;
        case 3:
            rate = 50;
            break;
        case 4:
            rate = 100;
            break;
        case 5:
            rate = 200;
            break;
        default:
            rate = 1000;
            break;
        }
        return rate;
    }
    public int getVX(int d)
    {
        int result;
        // Direction d steps by (vy, vx) as follows: 0 (0,1), 1 (1,1), 2 (1,0), 3 (1,-1), 4 (0,-1),
        // 5 (-1,-1), 6 (-1,0), 7 (-1,1). Positive vy is increasing map row.
        if (2 == d || 6 == d)
        {
            result = 0;
        }
        else if (d > 2 && d < 6)
        {
            result = -1;
        }
        else
        {
            result = 1;
        }
        return result;
    }
    public int getVY(int d)
    {
        int result;
        if (0 == d || 4 == d)
        {
            result = 0;
        }
        else if (d < 4)
        {
            result = 1;
        }
        else
        {
            result = -1;
        }
        return result;
    }
    public byte renewBlockSize(int a)
    {
        m_iDiaSizeY = getHeight() / 60;
        m_iDiaSizeX = getWidth() / 60;
        int oldSize = m_iBlockSize;
        // The zoom step wraps to 7 when it drops below 1.
        m_swa[1] = (short)(m_swa[1] + a);
        if (m_swa[1] < 1)
        {
            m_swa[1] = 7;
        }
        int screen;
        if (getHeight() < getWidth())
        {
            screen = getHeight();
        }
        else
        {
            screen = getWidth();
        }
        int minSize;
        if (2 > screen / 176)
        {
            minSize = 2;
        }
        else
        {
            minSize = screen / 176;
        }
        // A cell's size is side * 8 / step / 20 pixels, but never less than max(2, side / 176), so
        // the whole map can fit. For example, a side of 480 and step 2 give 96.
        if (screen * 8 / m_swa[1] / 20 > minSize)
        {
            m_iBlockSize = screen * 8 / m_swa[1] / 20;
        }
        else
        {
            m_iBlockSize = minSize;
        }
        // The cursor cell, not the view, is moved until it lies inside the visible area again.
        while (getPYfromMY_AY() < getFontSize() + m_iBlockSize)
        {
            m_swa[4] = (short)(m_swa[4] - 1);
        }
        while (getPYfromMY_AY() > getHeight() - getFontSize())
        {
            m_swa[4] = (short)(m_swa[4] + 1);
        }
        while (getSXfromMX_AX() > getWidth() - m_iBlockSize * 2)
        {
            m_swa[5] = (short)(m_swa[5] - 1);
        }
        while (getSXfromMX_AX() < m_iBlockSize)
        {
            m_swa[5] = (short)(m_swa[5] + 1);
        }
        byte result;
        // Returns 1 when the size changed, or when an attempt to zoom in further stopped at the
        // minimum size.
        if (oldSize == m_iBlockSize && (m_iBlockSize != minSize || a <= 0))
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return result;
    }
    public void renewDiaPos()
    {
        m_iDiaPos = getDiaTime();
    }
    public int nextFrame(int ms)
    {
        int result;
        // Nothing advances for zero time or while m_sba[2] is positive.
        if (ms == 0)
        {
            result = 0;
        }
        else if (m_sba[2] > 0)
        {
            result = 0;
        }
        else
        {
            int elapsed = 0;
            do
            {
                int step;
                if (ms - elapsed < 3600000)
                {
                    step = ms - elapsed;
                }
                else
                {
                    step = 3600000;
                }
                // A step is cut short at the next hour boundary so each hour's updates run exactly
                // once. For example, at 59:59 a 5000 ms step is cut to 1000.
                long hour = getHour(step);
                if (hour != getHour())
                {
                    step = (int)(3600000L - m_la[0] % 3600000L);
                }
                hour = getHour();
                int advanced = advanceTrain(step);
                elapsed = elapsed + advanced;
                // The hour passed here is the one just finished, and develop and putDT follow it.
                if (getHour() != hour)
                {
                    renewPassenger((int)(hour % 24L));
                    develop();
                    putDT();
                }
                // The clock stops at this fixed end time.
                if (m_la[0] == 165542400000L)
                {
                    break;
                }
                // A step shorter than asked means the simulation stopped early, so the remaining
                // time is not forced through.
                if (advanced != step)
                {
                    break;
                }
            }
            while (ms > elapsed);
            putDT();
            result = elapsed;
        }
        return result;
    }
    public void getTimeString(ref J_String str, long t)
    {
        Calendar cal = Calendar.getInstance();
        cal.setTimeInMillis(t);
        getTimeString_main(ref str, cal);
    }
    public void getTimeString_main(ref J_String str, Calendar c)
    {
        if (getTextWidth() >= 23)
        {
            createTimeString(ref str, c.get(4), c.get(5), c.get(6));
        }
        else
        {
            createTimeString(ref str, c.get(4), c.get(5));
        }
    }
    public void paint(Graphics g)
    {
        J_String password = default;
        if (m_iState < 2 || 0 != m_b2IME)
        {
            return;
        }
        m_bPaint = 1;
        uint step;
        // The refresh clock advances by at most one interval per paint and snaps to now when it
        // lags by more than ten intervals.
        if ((uint)getRRate() < Module1.timeGetTime() - m_dwLastRefresh)
        {
            step = (uint)getRRate();
        }
        else
        {
            step = Module1.timeGetTime() - m_dwLastRefresh;
        }
        m_dwLastRefresh = m_dwLastRefresh + step;
        if (Module1.timeGetTime() - m_dwLastRefresh > (uint)(getRRate() * 10))
        {
            m_dwLastRefresh = Module1.timeGetTime();
        }
        g.@lock();
        // The same graphics helper is shared with the window classes for this frame, so it must be
        // set before any window is drawn.
        m_tug.m_g = g;
        TUW_Text.m_tug = m_tug;
        TUWnd.m_tug = TUW_Text.m_tug;
        m_tug.setFont(getDJFont());
        // Each state draws its windows in order, later ones over earlier ones.
        switch (m_iState - 2)
        {
        case 0:
            TUWnd2.put(m_iWndBG);
            TUWnd2.put(m_iWndTitleBG);
            TUWnd2.put(m_iWndTitleMenu);
            if (0 != m_iMsgWait)
            {
                TUWnd2.put(m_iWndMsg);
            }
            break;
        case 1:
            TUWnd2.put(m_iWndBG);
            TUWnd2.put(m_iWndTitleBG);
            TUWnd2.put(m_iWndTitleHajime);
            break;
        case 2:
            TUWnd2.put(m_iWndBG);
            TUWnd2.put(m_iWndTitleBG);
            TUWnd2.put(m_iWndTitleSonotaA);
            break;
        case 3:
            TUWnd2.put(m_iWndBG);
            TUWnd2.put(m_iWndTitleBG);
            TUWnd.setString(m_iWndTitleLogin, 4, new J_String(LoginID));
            toAsterString(ref password, LoginPass);
            TUWnd.setString(m_iWndTitleLogin, 5, password);
            TUWnd2.put(m_iWndTitleLogin);
            TUWnd.setY(m_iWndYesNo, getHeight() * 3 / 5);
            TUWnd2.put(m_iWndYesNo);
            if (0 != m_iMsgWait)
            {
                TUWnd2.put(m_iWndMsg);
            }
            break;
        case 4:
            TUWnd2.put(m_iWndBG);
            TUWnd2.put(m_iWndTitleBG);
            TUWnd2.put(m_iWndTitleLogin);
            TUWnd2.put(m_iWndMsg);
            break;
        case 5:
            TUWnd2.put(m_iWndBG);
            TUWnd2.put(m_iWndTitleBG);
            TUWnd2.put(m_iWndTitleSonotaB);
            if (0 != m_iMsgWait)
            {
                TUWnd2.put(m_iWndMsg);
            }
            break;
        case 6:
        case 7:
            TUWnd2.put(m_iWndMsg);
            break;
        case 8:
            m_tug.setColor(0);
            g.fillRect(0, 0, getWidth(), getHeight());
            break;
        case 9:
            // The map is redrawn unless a menu or dialog is open during a plain repaint; m_bPutMap
            // forces a redraw.
            if (0 == m_bCmd && 0 == m_bPointDia && 0 == m_bFormDia || (0 == m_bRepaint || 0 != m_bPutMap))
            {
                m_bPutMap = 0;
                putMap(g);
            }
            TUWnd2.put(m_iWndDate);
            TUWnd2.put(m_iWndTime);
            if (0 != m_sba[4])
            {
                // The low two bits give the number of fund lines, with value 4 meaning one line;
                // the window is lifted by that many rows.
                int lines = m_sba[4] & 3;
                if (m_sba[4] == 4)
                {
                    lines = 1;
                }
                TUWnd.m_iaY[m_iWndFund] = getHeight() - getFontSize() * 13 / 6 * lines;
                TUWnd2.put(m_iWndFund);
            }
            if (0 != m_bTrain)
            {
                TUWnd2.put(m_iWndTrainList);
            }
            if (0 != m_bCmd)
            {
                TUWnd2.put(m_iWndCmd);
                if (0 != m_bCRail)
                {
                    TUWnd2.put(m_iWndCRail);
                }
                if (0 != m_bCTrain)
                {
                    TUWnd2.put(m_iWndCTrain);
                }
                if (0 != m_bCStation)
                {
                    TUWnd2.put(m_iWndCStation);
                }
                if (0 != m_bCTochi)
                {
                    TUWnd2.put(m_iWndCTochi);
                }
                if (0 != m_bCFunc)
                {
                    TUWnd2.put(m_iWndCFunc);
                }
                if (0 != m_bCFCBalance)
                {
                    TUWnd2.put(m_iWndCFCBalance);
                }
                if (0 != m_bCFCRRate)
                {
                    TUWnd2.put(m_iWndCFCRRate);
                }
                if (0 != m_bCFCFont)
                {
                    TUWnd2.put(m_iWndCFCFont);
                }
            }
            if (0 != m_bCTrain)
            {
                TUWnd2.put(m_iWndCTrain);
            }
            if (0 != m_bCursor)
            {
                putCursor(g);
            }
            else if (-1 != m_iFY)
            {
                putPlan();
            }
            if (-1 != m_iArrow)
            {
                drawArrow();
            }
            if (0 != m_bPointDia)
            {
                putPointDia();
            }
            if (0 != m_bFormDia)
            {
                putFormDia();
            }
            if (0 != m_bTrainCmd)
            {
                TUWnd2.put(m_iWndTrainCmd);
            }
            if (-1 != m_iTrainNo)
            {
                putTrainState();
                TUWnd2.put(m_iWndTrainState);
            }
            if (0 != m_bBuyTrain)
            {
                putBuyTrain();
                TUWnd2.put(m_iWndBuyTrain);
            }
            if (0 != m_iMsgWait)
            {
                TUWnd2.put(m_iWndMsg);
            }
            if (0 != m_bYesNo)
            {
                TUWnd.setY(m_iWndYesNo, getHeight() * 3 / 5);
                TUWnd2.put(m_iWndYesNo);
            }
            break;
        case 10:
            putMap(g);
            TUWnd2.put(m_iWndDate);
            TUWnd2.put(m_iWndTime);
            TUWnd2.put(m_iWndRank);
            // The dialog appears only when fund plus assets exceed m_la[4].
            if (m_la[4] < m_la[1] + m_la[3])
            {
                TUWnd.setY(m_iWndYesNo, getHeight() / 2 + m_fontM.getHeight() * 6 / 2);
                TUWnd2.put(m_iWndYesNo);
            }
            break;
        case 11:
            TUWnd2.put(m_iWndEntryMain);
            TUWnd2.put(m_iWndEntryCmd);
            break;
        case 12:
            putMap(g);
            TUWnd2.put(m_iWndDate);
            TUWnd2.put(m_iWndTime);
            TUWnd2.put(m_iWndRank);
            break;
        case 13:
            TUWnd2.put(m_iWndRankResultMain);
            TUWnd2.put(m_iWndRankResultCmd);
            break;
        }
        g.unlock(1);
        m_bRepaint = 0;
        m_bPaint = 0;
    }
    public int getCursorY(int y)
    {
        // Unlike getSYfromMY, this uses the whole cell of the view centre, so its position moves
        // in whole blocks.
        return (y - m_swa[6] / 64) * m_iBlockSize + getHeight() / 2;
    }
    public int getCursorX(int x)
    {
        return (x - m_swa[7] / 64) * m_iBlockSize + getWidth() / 2;
    }
    public void selectRegion(int y, int x, int w, int v, int s)
    {
        // The rectangle from (y,x) to (w,v) is walked inclusively in either direction. For s of -1
        // or more, every buyable cell is priced, and s of 0 or more also writes type s into it.
        m_sqwCost = 0;
        m_tug.setColor(6710886);
        int cy = y;
        while (true)
        {
            int cx = x;
            while (true)
            {
                if (s >= -1)
                {
                    if (0 != isBuyLand(cy, cx))
                    {
                        m_tug.m_g.drawRect(getSXfromMX(cx), getPYfromMY(cy) - m_iBlockSize, m_iBlockSize, m_iBlockSize);
                        m_sqwCost = m_sqwCost + getLandValue(cy, cx);
                        int typ = getMapTyp(cy, cx);
                        // On top of land value, type 3 adds 100 and buildings add 2^level * (level
                        // + 2) * 200; for example, type 9 (level 2) adds 3200.
                        if (3 == typ)
                        {
                            m_sqwCost = m_sqwCost + 100;
                        }
                        if (typ >= 7 && typ <= 18)
                        {
                            m_sqwCost = m_sqwCost + pow_2(typ - 7) * (typ + 2 - 7) * 200;
                        }
                        if (typ >= 19 && typ <= 30)
                        {
                            m_sqwCost = m_sqwCost + pow_2(typ - 19) * (typ + 2 - 19) * 200;
                        }
                        if (s >= 0)
                        {
                            setMapTyp(cy, cx, s);
                        }
                    }
                }
                else if (0 == getMapTyp(cy, cx))
                {
                    m_tug.m_g.drawRect(getSXfromMX(cx), getPYfromMY(cy) - m_iBlockSize, m_iBlockSize, m_iBlockSize);
                    m_sqwCost = m_sqwCost + getLandValue(cy, cx);
                    if (-3 == s)
                    {
                        setMapTyp(cy, cx, 1);
                    }
                }
                if (cx == v)
                {
                    break;
                }
                // The step direction is fixed from the start corner, and each row and column ends
                // on an equality check, so both bounds are included.
                cx = cx + getSign(v - x);
            }
            if (cy == w)
            {
                break;
            }
            cy = cy + getSign(w - y);
        }
    }
    public byte isBuyLand(int y, int x)
    {
        byte result;
        int typ = getMapTyp(y, x);
        // Types 0, 4 and 6 cannot be bought; any other value, including buildings, can.
        if (0 == typ)
        {
            result = 0;
        }
        else if (4 == typ)
        {
            result = 0;
        }
        else if (6 == typ)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return result;
    }
    public byte isPlugin(int n)
    {
        // Returns 1 for every n.
        return 1;
    }
    public unsafe void putMap3D()
    {
        Graphics3D g3 = m_tug.m_g3;
        Module1.wglMakeCurrent(m_gl.m_hDC, Module1.g_hRC);
        Module1.glClear(16640u);
        Module1.glLoadIdentity();
        // The view size grows with the zoom step and is stretched along the longer screen side to
        // keep the aspect ratio.
        int viewHeight = m_swa[1] * 128;
        int viewWidth = m_swa[1] * 128;
        if (getWidth() < getHeight())
        {
            viewHeight = viewHeight * getHeight() / getWidth();
        }
        else
        {
            viewWidth = viewWidth * getWidth() / getHeight();
        }
        g3.setParallelView(viewWidth, viewHeight);
        // The camera sits 1000 units back on both map axes and 815 up, looking at the cursor; 3D x
        // takes map X and 3D y takes map Y.
        Vector3D eye = new Vector3D(m_swa[3] - 1000, m_swa[2] - 1000, 815f);
        Vector3D target = new Vector3D(m_swa[3], m_swa[2], 0f);
        Vector3D up = new Vector3D(0f, 0f, 1f);
        m_trans.lookAt(eye, target, up);
        g3.setTransform(m_trans);
        Light ambient = new Light();
        ambient.setMode(128);
        ambient.setColor(16777215);
        ambient.setIntensity(4f);
        g3.addLight(ambient, null);
        // fromNoon is ms until noon; daylight is positive between 3:00 and 21:00. The sun is added
        // only past one hour of daylight, with intensity about 0.73 at noon and near 0 at the
        // edges.
        int fromNoon = 43200000 - (int)(m_la[0] % 86400000L);
        int daylight = 32400000 - abs(fromNoon);
        if (daylight > 3600000)
        {
            Light sun = new Light();
            sun.setMode(129);
            sun.setColor(16777215);
            sun.setIntensity((float)(0.82f - 3.24e+07 / (float)daylight / 11d));
            sun.setVector(new Vector3D((float)(-(float)fromNoon / 1000d / 60d / 60d), 2f, -3f));
            g3.addLight(sun, null);
        }
        g3.renderObject3D(m_prSea, null);
        for (int by = 0; by < 22; by++)
        {
            for (int bx = 0; bx < 22; bx++)
            {
                // by * 176 / 8 is by * 22, matching the ground tile layout.
                g3.renderObject3D(m_praGround[by * 176 / 8 + bx], null);
            }
        }
        for (int y = 0; y < 176; y++)
        {
            for (int x = 0; x < 176; x++)
            {
                int typ = getMapTyp(y, x);
                if (typ < 7 || typ > 30)
                {
                    continue;
                }
                Transform building = new Transform();
                building.translate(x * 64 + 32, y * 64 + 32, 0f);
                g3.renderObject3D(m_graBuilding[typ - 7], building);
            }
        }
        for (int st = 0; st < Station.size(); st++)
        {
            if (Station.m_Y[st] < 0)
            {
                continue;
            }
            Transform platform = new Transform();
            platform.translate(Station.m_X[st] * 64 + 32, Station.m_Y[st] * 64 + 32, 0f);
            g3.renderObject3D(m_prPlatform, platform);
        }
        for (int n = 0; n < Train.size(); n++)
        {
            if (Train.isArrange(n) == 0)
            {
                continue;
            }
            // Every train shares one primitive, so its colour must be set right before each
            // render.
            setPrimitiveTrainClr(Train.m_Clr[n]);
            Transform train = new Transform();
            train.translate(Train.getRCX(n), Train.getRCY(n), 0f);
            train.rotate(0f, 0f, 1f, TUJLib.getAngle360(Train.getVector(n)));
            g3.renderObject3D(m_prTrain, train);
        }
        for (int r = 0; r < Rail.size(); r++)
        {
            if (Rail.isValid(r) == 0)
            {
                continue;
            }
            int fy = Rail.m_iFY[r];
            int fx = Rail.m_iFX[r];
            int ty = Rail.m_iTY[r];
            int tx = Rail.m_iTX[r];
            Transform rail = new Transform();
            // A rail is the unit model scaled by length / 64 along x, turned to the segment's
            // angle and placed at its midpoint.
            rail.translate((fx + tx) / 2, (fy + ty) / 2, 0f);
            rail.rotate(0f, 0f, 1f, TUJLib.getAngle(fy, fx, ty, tx));
            int length = TUJLib.getLength(fy, fx, ty, tx);
            rail.scale((float)(length / 64d), 1f, 1f);
            g3.renderObject3D(m_prRail, rail);
        }
        if (0 == m_bTrainLock)
        {
            set3dCursor();
            g3.renderObject3D(m_prCursorP, null);
            g3.renderObject3D(m_prCursorW, null);
        }
        g3.flushBuffer();
    }
    public void set3dCursor()
    {
        int[] pointer = m_prCursorP.getVertexArray();
        // The pointer is a triangle from the cursor's ground point up to a height of 120.
        pointer[0] = m_swa[3];
        pointer[1] = m_swa[2];
        pointer[2] = 0;
        pointer[3] = m_swa[3] + 20;
        pointer[4] = m_swa[2] - 20;
        pointer[5] = 120;
        pointer[6] = m_swa[3] - 20;
        pointer[7] = m_swa[2] + 20;
        pointer[8] = 120;
        int cy = m_swa[4] * 64;
        int cx = m_swa[5] * 64;
        int[] frame = m_prCursorW.getVertexArray();
        // The frame is three square outlines around the 64-unit cell, each 7, 4 or 1 units outside
        // it. Every outline takes 8 vertices, four segments at z = 1, and the three fill 72 ints.
        int[] margins = { 7, 4, 1 };
        int index = 0;
        for (int k = 0; k < margins.Length; k++)
        {
            int lo = -margins[k];
            int hi = 63 + margins[k];
            int[] xs = { lo, hi, hi, hi, hi, lo, lo, lo };
            int[] ys = { lo, lo, lo, hi, hi, hi, hi, lo };
            for (int p = 0; p < 8; p++)
            {
                frame[index++] = cx + xs[p];
                frame[index++] = cy + ys[p];
                frame[index++] = 1;
            }
        }
    }
    public unsafe void putMsg(sbyte* s, int t)
    {
        putMsg(new J_String(s), t);
    }
    public void putMsg(J_String s, int t)
    {
        TUWnd.setString(m_iWndMsg, 0, new J_String(s));
        m_iMsgWait = t;
    }
    public void putPlan()
    {
        extendRail(TUJLib.getAngle8(m_swa[4] - m_iFY, m_swa[5] - m_iFX), 0);
    }
    public void putDiaGraduation()
    {
        // The grid spans 48 half-hour columns with a line every 4 columns, two hours apart, and 5
        // rows tall.
        int top = TUWnd.m_iaY[m_iWndDia] + getFontSize() + m_iDiaSizeY;
        int left = TUWnd.m_iaX[m_iWndDia] + m_iDiaSizeX * 4;
        m_tug.setColor(16777215);
        for (int dy = 0; dy <= m_iDiaSizeY * 5; dy = dy + m_iDiaSizeY * 5)
        {
            m_tug.m_g.drawLine(left, top + dy, left + m_iDiaSizeX * 48, top + dy);
        }
        for (int dx = 0; dx <= m_iDiaSizeX * 48; dx = dx + m_iDiaSizeX * 4)
        {
            m_tug.m_g.drawLine(left + dx, top, left + dx, top + m_iDiaSizeY * 5);
        }
    }
    public void putDiaMain()
    {
        TUWnd2.put(m_iWndDia);
        putDiaGraduation();
    }
    public void putPointDia()
    {
        putDiaMain();
        // Each point stores 6 bytes, 48 bits, one flag per half-hour slot, expanded to 0/1 entries
        // before drawing.
        putDiaData(toASBFromABit(Bunki.m_sbaDia, searchPointIndex() * 6, 6), 0);
        if (0 != m_bPointCmd)
        {
            TUWnd2.put(m_iWndPointCmd);
        }
    }
    public void putFormDia()
    {
        putDiaMain();
        putDiaData(Form.m_DD, searchFormIndex() * 48);
        putStationState();
        if (0 != m_bFormCmd)
        {
            TUWnd2.put(m_iWndFormCmd);
            TUWnd2.put(m_iWndStationState);
        }
    }
    public byte isScreen(int y, int x)
    {
        byte result;
        if (y < 0)
        {
            result = 0;
        }
        else if (y >= getHeight())
        {
            result = 0;
        }
        else if (x < 0)
        {
            result = 0;
        }
        else if (x >= getWidth())
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return result;
    }
    public void putRail2D(int fy, int fx, int ty, int tx, int c)
    {
        fy = getPYfromRY(fy);
        fx = getSXfromRX(fx);
        ty = getPYfromRY(ty);
        tx = getSXfromRX(tx);
        if (0 == isScreen(fy, fx))
        {
            isScreen(ty, tx);
        }
        // Rails are drawn as a wide line of colour c, at least 5 pixels, with a narrower line in
        // colour 0 over it, at least 2 pixels.
        int width = m_iBlockSize / 3;
        m_tug.setColor(c);
        int outer;
        if (5 > width)
        {
            outer = 5;
        }
        else
        {
            outer = width;
        }
        m_tug.drawLineD(fx, fy, tx, ty, outer);
        m_tug.setColor(0);
        int inner;
        if (2 > width / 2)
        {
            inner = 2;
        }
        else
        {
            inner = width / 2;
        }
        m_tug.drawLineD(fx, fy, tx, ty, inner);
    }
    public void setCursorTrain(int n)
    {
        // The cursor and the view centre are both moved onto the train's current position.
        Train.renewRYX(n);
        m_swa[2] = (short)Train.getRCY(n);
        m_swa[6] = m_swa[2];
        m_swa[3] = (short)Train.getRCX(n);
        m_swa[7] = m_swa[3];
        m_swa[4] = (short)(m_swa[2] / 64);
        m_swa[5] = (short)(m_swa[3] / 64);
    }
    public int readDIS(DataInputStream dis, J_String s)
    {
        sbyte[] buffer = new sbyte[1024 * 4];
        int length = 0;
        try
        {
            // Reads bytes up to a zero terminator or 4096 bytes, and stream errors end the read
            // quietly. The string is assigned only to the local parameter, and SPRead uses only
            // the returned length, which excludes the terminator.
            while (length < buffer.Length)
            {
                buffer[length] = dis.readByte();
                if (0 == buffer[length])
                {
                    break;
                }
                length = length + 1;
            }
            s = new J_String(buffer, 0, length);
        }
        catch (System.Exception)
        {
        }
        return length;
    }
    public void readDIS(DataInputStream dis, long[] v)
    {
        for (int i = 0; i < v.Length; i++)
        {
            v[i] = dis.readLong();
        }
    }
    public void readDIS(DataInputStream dis, int[] v)
    {
        for (int i = 0; i < v.Length; i++)
        {
            v[i] = dis.readInt();
        }
    }
    public void readDIS(DataInputStream dis, short[] v)
    {
        for (int i = 0; i < v.Length; i++)
        {
            v[i] = dis.readShort();
        }
    }
    public void readDIS(DataInputStream dis, sbyte[] v)
    {
        for (int i = 0; i < v.Length; i++)
        {
            v[i] = dis.readByte();
        }
    }
    public long[] readDISAry(DataInputStream dis, long[] v)
    {
        // The prefix counts bytes, so it is divided by the element size: a prefix of 40 gives 10
        // ints. A new array is made when the count differs, so callers must keep the returned
        // array.
        int size = dis.readInt();
        if (size / 8 != v.Length)
        {
            v = new long[size / 8];
        }
        readDIS(dis, v);
        return v;
    }
    public int[] readDISAry(DataInputStream dis, int[] v)
    {
        int size = dis.readInt();
        if (size / 4 != v.Length)
        {
            v = new int[size / 4];
        }
        readDIS(dis, v);
        return v;
    }
    public short[] readDISAry(DataInputStream dis, short[] v)
    {
        int size = dis.readInt();
        if (size / 2 != v.Length)
        {
            v = new short[size / 2];
        }
        readDIS(dis, v);
        return v;
    }
    public sbyte[] readDISAry(DataInputStream dis, sbyte[] v)
    {
        int size = dis.readInt();
        if (size != v.Length)
        {
            v = new sbyte[size];
        }
        readDIS(dis, v);
        return v;
    }
    public void removeRail()
    {
        // Trains on the removed segment are unplaced first.
        Train.setNonPlacement_Rail(Rail.remove(m_swa[4], m_swa[5]));
        int prm = getMapPrm(m_swa[4], m_swa[5]);
        // Each direction bit of this cell clears the opposite bit on the neighbour in that
        // direction; for example, bit 1 points to (0,+1) and clears that cell's bit 16. A
        // neighbour left with no bits reverts to type 0.
        if (0 != (prm & 1))
        {
            removeRail_main(16, 0, 1);
        }
        if (0 != (prm & 2))
        {
            removeRail_main(32, 1, 1);
        }
        if (0 != (prm & 4))
        {
            removeRail_main(64, 1, 0);
        }
        if (0 != (prm & 8))
        {
            removeRail_main(128, 1, -1);
        }
        if (0 != (prm & 16))
        {
            removeRail_main(1, 0, -1);
        }
        if (0 != (prm & 32))
        {
            removeRail_main(2, -1, -1);
        }
        if (0 != (prm & 64))
        {
            removeRail_main(4, -1, 0);
        }
        if (0 != (prm & 128))
        {
            removeRail_main(8, -1, 1);
        }
        setMapTyp(m_swa[4], m_swa[5], 0);
        addFund(-100L);
        // Three direction bits mark a branch point, so its branch entry is removed as well.
        if (3 == countBitByte(prm))
        {
            Bunki.remove(getRYfromMYC(m_swa[4]), getRXfromMXC(m_swa[5]));
        }
        // Station links are recomputed for the whole 3 by 3 block around the removed cell.
        changeRailPr2(m_swa[4] - 1, m_swa[5] - 1);
        changeRailPr2(m_swa[4] - 1, m_swa[5]);
        changeRailPr2(m_swa[4] - 1, 1 + m_swa[5]);
        changeRailPr2(m_swa[4], m_swa[5] - 1);
        changeRailPr2(m_swa[4], m_swa[5]);
        changeRailPr2(m_swa[4], 1 + m_swa[5]);
        changeRailPr2(1 + m_swa[4], m_swa[5] - 1);
        changeRailPr2(1 + m_swa[4], m_swa[5]);
        changeRailPr2(1 + m_swa[4], 1 + m_swa[5]);
        saveAuto();
    }
    public void removeRail_main(int p, int w, int v)
    {
        int y = m_swa[4] + w;
        int x = m_swa[5] + v;
        // XOR clears the bit on the assumption that it is set.
        setMapPrm(y, x, getMapPrm(y, x) ^ p);
        if (0 == getMapPrm(y, x))
        {
            setMapTyp(y, x, 0);
        }
    }
    public void removeStation()
    {
        // The removed station's index goes to Form.remove so its rail links go with it; neighbour
        // rails then relink to whatever station remains beside them.
        Form.remove(Station.remove(m_swa[4], m_swa[5]));
        setMapTyp(m_swa[4], m_swa[5], 0);
        renewMapPr2(m_swa[4] - 1, m_swa[5]);
        renewMapPr2(1 + m_swa[4], m_swa[5]);
        renewMapPr2(m_swa[4], m_swa[5] - 1);
        renewMapPr2(m_swa[4], 1 + m_swa[5]);
        addFund(-1000L);
    }
    public void renewMapPr2(int y, int x)
    {
        if (4 != getMapTyp(y, x))
        {
            return;
        }
        setMapPr2(y, x, Station.searchIndexNeighbor(y, x));
    }
    public void renewPassenger(int nt)
    {
        for (int y = 0; y < 176; y++)
        {
            for (int x = 0; x < 176; x++)
            {
                int typ = getMapTyp(y, x);
                int level = -1;
                if (typ >= 7 && typ <= 18)
                {
                    level = typ - 7;
                }
                if (typ >= 19 && typ <= 30)
                {
                    level = typ - 19;
                }
                if (-1 == level)
                {
                    continue;
                }
                // The hourly load decays by pr2 / 64 + 4, floored at 0; for example, 100 becomes
                // 95.
                addMapPr2(y, x, -getMapPr2(y, x) / 64 - 4);
                if (getMapPr2(y, x) < 0)
                {
                    setMapPr2(y, x, 0);
                }
                if (getMapPrm(y, x) > 0)
                {
                    // A positive prm decays by prm / 8 + 8, floored at 0.
                    addMapPrm(y, x, -getMapPrm(y, x) / 8 - 8);
                    if (getMapPrm(y, x) < 0)
                    {
                        setMapPrm(y, x, 0);
                    }
                }
                else if (nt == 0)
                {
                    if (RND_get(30000) < -getMapPrm(y, x))
                    {
                        setMapTyp(y, x, 1);
                    }
                    if (getMapPrm(y, x) > -(typ - level))
                    {
                        addMapPrm(y, x, -1);
                    }
                }
            }
        }
    }
    public byte saveAuto()
    {
        byte result;
        // Saves only when m_sba[5] is set and the clock has moved since the last save.
        if (m_sba[5] == 0)
        {
            result = 0;
        }
        else if (m_lSaveDT == m_la[0])
        {
            result = 0;
        }
        else
        {
            saveGame(2, 0);
            result = 1;
        }
        return result;
    }
    public void saveGameNet_read_close(HttpConnection hc)
    {
        // The server's reply, up to 1024 bytes, is read and discarded before both streams close.
        hc.connect();
        sbyte[] by = new sbyte[1024];
        InputStream input = hc.openInputStream();
        input.read(by);
        input.close();
        hc.close();
    }
    public int SPRead(DataInputStream dis, MTP mtp)
    {
        J_String s = null;
        // Read order mirrors SPWrite: name, then sb, sw, sdw and sqw. Only the arrays that are
        // non-null in mtp are read, so mtp must have the same layout as when it was written.
        int size = readDIS(dis, s) + 1;
        if (mtp.sb != null)
        {
            mtp.sb = readDISAry(dis, mtp.sb);
        }
        if (mtp.sw != null)
        {
            mtp.sw = readDISAry(dis, mtp.sw);
        }
        if (mtp.sdw != null)
        {
            mtp.sdw = readDISAry(dis, mtp.sdw);
        }
        if (mtp.sqw != null)
        {
            mtp.sqw = readDISAry(dis, mtp.sqw);
        }
        return size + mtp.size() + 4;
    }
    public void SPWrite(DataOutputStream dos, MTP mtp)
    {
        writeDOS(dos, mtp.m_sName);
        if (mtp.sb != null)
        {
            writeDOSAry(dos, mtp.sb);
        }
        if (mtp.sw != null)
        {
            writeDOSAry(dos, mtp.sw);
        }
        if (mtp.sdw != null)
        {
            writeDOSAry(dos, mtp.sdw);
        }
        if (mtp.sqw != null)
        {
            writeDOSAry(dos, mtp.sqw);
        }
    }
    public void setSaveAry(MTP[] mtpa)
    {
        // This index order is the save layout: the 47 entries (0 to 46) must be built in the same
        // order that these assignments read them.
        m_sba = mtpa[0].sb;
        m_swa = mtpa[1].sw;
        m_sdwa = mtpa[2].sdw;
        m_la = mtpa[3].sqw;
        m_sbaMapTyp = mtpa[4].sb;
        m_sbaMapPrm = mtpa[5].sb;
        m_sbaMapPr2 = mtpa[6].sb;
        m_sbaMapVal = mtpa[7].sb;
        Bunki.m_sbaDia = mtpa[8].sb;
        Bunki.m_y = mtpa[9].sw;
        Bunki.m_x = mtpa[10].sw;
        RndMap = mtpa[11].sw;
        Station.m_Y = mtpa[12].sw;
        Station.m_X = mtpa[13].sw;
        Station.m_PDH = mtpa[14].sdw;
        Station.m_PDO = mtpa[15].sdw;
        Station.m_PLM = mtpa[16].sdw;
        Station.m_PTM = mtpa[17].sdw;
        Station.m_aSS = mtpa[18].sb;
        Train.m_n = mtpa[19].sw;
        Train.m_aRN = mtpa[20].sw;
        Train.m_aRP = mtpa[21].sqw;
        Train.m_NF = mtpa[22].sw;
        Train.m_NP = mtpa[23].sqw;
        Train.m_aPaH = mtpa[24].sw;
        Train.m_aPaO = mtpa[25].sw;
        Train.m_SP = mtpa[26].sdw;
        Train.m_Typ = mtpa[27].sb;
        Train.m_Clr = mtpa[28].sdw;
        Train.m_IncomeD = mtpa[29].sqw;
        Train.m_IncomeM = mtpa[30].sqw;
        Train.m_IncomeY = mtpa[31].sqw;
        Train.m_aMY = mtpa[32].sdw;
        Train.m_aMX = mtpa[33].sdw;
        Train.m_aRY = mtpa[34].sdw;
        Train.m_aRX = mtpa[35].sdw;
        BuyTrainClr = mtpa[36].sdw;
        Rail.m_iFY = mtpa[37].sw;
        Rail.m_iFX = mtpa[38].sw;
        Rail.m_iTY = mtpa[39].sw;
        Rail.m_iTX = mtpa[40].sw;
        Form.m_station = mtpa[41].sw;
        Form.m_rail = mtpa[42].sw;
        Form.m_rp = mtpa[43].sqw;
        Form.m_DD = mtpa[44].sb;
        Form.m_my = mtpa[45].sw;
        Form.m_mx = mtpa[46].sw;
    }
    public void takeTrain(int n)
    {
        // searchTakeIndex gives a free passenger slot, and -1 means the train has none.
        int slot = Train.searchTakeIndex(n);
        if (-1 == slot)
        {
            return;
        }
        // Capacity is counted in sixteenths; for example, a take value of 200 allows 55 * 16 =
        // 880, that is 55 riders after the final shift by 4.
        int capacity = (255 - Train.getTakeP(n)) << 4;
        slot = slot + n * 16;
        int st = searchStopStation(n);
        if (-1 == st)
        {
            return;
        }
        int sy = Station.m_Y[st];
        int sx = Station.m_X[st];
        Station.m_aSS[slot] = (sbyte)st;
        int office = 0;
        int home = 0;
        // Rings are searched as in trainGetOff_main, home riders first and then office riders on
        // each cell, with the mirrored cell after. When room runs out the last batch is cut to
        // fit, the inner loop breaks, and later rings add nothing.
        for (int range = 1; range < 16; range++)
        {
            for (int dy = -range; dy <= range; dy++)
            {
                int dx = abs(dy) - range;
                int found = takeTrain_main(sy + dy, sx + dx, range, 0);
                int room = capacity - office - home;
                if (room < found)
                {
                    home = home + room;
                }
                else
                {
                    home = home + found;
                    found = takeTrain_main(sy + dy, sx + dx, range, 1);
                    room = capacity - office - home;
                    if (room < found)
                    {
                        office = office + room;
                    }
                    else
                    {
                        office = office + found;
                        if (0 == dx)
                        {
                            continue;
                        }
                        found = takeTrain_main(sy + dy, sx - dx, range, 0);
                        room = capacity - office - home;
                        if (room < found)
                        {
                            home = home + room;
                        }
                        else
                        {
                            home = home + found;
                            found = takeTrain_main(sy + dy, sx - dx, range, 1);
                            room = capacity - office - home;
                            if (room < found)
                            {
                                office = office + room;
                            }
                            else
                            {
                                office = office + found;
                                continue;
                            }
                        }
                    }
                }
                break;
            }
        }
        Train.m_aPaH[slot] = (short)(home >> 4);
        Train.m_aPaO[slot] = (short)(office >> 4);
    }
    public void writeDOS(DataOutputStream dos, J_String s)
    {
        // The zero terminator matches what readDIS stops on.
        writeDOS(dos, s.getBytes());
        dos.writeByte(0);
    }
    public void writeDOS(DataOutputStream dos, long[] dt)
    {
        for (int i = 0; i < dt.Length; i++)
        {
            dos.writeLong(dt[i]);
        }
    }
    public void writeDOS(DataOutputStream dos, int[] dt)
    {
        for (int i = 0; i < dt.Length; i++)
        {
            dos.writeInt(dt[i]);
        }
    }
    public void writeDOS(DataOutputStream dos, short[] dt)
    {
        for (int i = 0; i < dt.Length; i++)
        {
            dos.writeShort(dt[i]);
        }
    }
    public void writeDOS(DataOutputStream dos, sbyte[] dt)
    {
        for (int i = 0; i < dt.Length; i++)
        {
            dos.writeByte(dt[i]);
        }
    }
    public void writeDOSAry(DataOutputStream dos, long[] dt)
    {
        // The length prefix is in bytes, as readDISAry expects.
        dos.writeInt(dt.Length * 8);
        writeDOS(dos, dt);
    }
    public void writeDOSAry(DataOutputStream dos, int[] dt)
    {
        dos.writeInt(dt.Length * 4);
        writeDOS(dos, dt);
    }
    public void writeDOSAry(DataOutputStream dos, short[] dt)
    {
        dos.writeInt(dt.Length * 2);
        writeDOS(dos, dt);
    }
    public void writeDOSAry(DataOutputStream dos, sbyte[] dt)
    {
        dos.writeInt(dt.Length);
        writeDOS(dos, dt);
    }
    public void setRailForm(int n)
    {
        if (n < 0 || n >= Station.size())
        {
            return;
        }
        int y = Station.m_Y[n];
        int x = Station.m_X[n];
        // Cells above and below are searched with (0,1) and cells left and right with (1,0); each
        // rail found becomes a Form entry with its position along the rail in U units.
        setRailForm_main(n, y - 1, x, 0, 1);
        setRailForm_main(n, 1 + y, x, 0, 1);
        setRailForm_main(n, y, x - 1, 1, 0);
        setRailForm_main(n, y, 1 + x, 1, 0);
    }
    public void setRailForm_main(int n, int y, int x, int w, int v)
    {
        int[] found = Rail.searchMP(y, x, w, v);
        if (found != null)
        {
            Form.add(n, found[0], getUfR(Rail.getPos(found[0], getRYfromMYC(y), getRXfromMXC(x))), y, x);
        }
    }
    public int searchPointIndex()
    {
        // The branch is looked up at the cursor cell's centre in R units, the same point addPoint
        // stores.
        return Bunki.searchIndex(getRYfromMYC(m_swa[4]), getRXfromMXC(m_swa[5]));
    }
    public int searchPointIndexR(int[] yx)
    {
        return Bunki.searchIndex(getMYfromRY(yx[0]), getMXfromRX(yx[1]));
    }
    public int searchFormIndex()
    {
        return Form.searchIndex(m_swa[4], m_swa[5]);
    }
    public int searchStationIndex(int y, int x)
    {
        return Station.searchIndex(y, x);
    }
    public int searchStationIndex()
    {
        return searchStationIndex(m_swa[4], m_swa[5]);
    }
    public int searchStationNeighbor(int y, int x)
    {
        int result;
        int prm = getMapPrm(y, x);
        // A match needs exactly two direction bits, at least one of them on the 17 or 68 axes.
        if (countBitByte(prm) != 2)
        {
            result = -1;
        }
        else if (0 == (prm & 17) && 0 == (prm & 68))
        {
            result = -1;
        }
        else
        {
            result = Station.searchIndexNeighbor(y, x);
        }
        return result;
    }
    public int searchStopStation(int n)
    {
        for (int car = 0; car < 2; car++)
        {
            int index = n * 2 + car;
            int my = Train.m_aMY[index];
            int mx = Train.m_aMX[index];
            // For each of the two cars, both sides of the heading (angle + 2 and + 6, mod 8) are
            // checked; the first station found wins.
            int dir = (Train.getAngle8(n) + 2) & 7;
            int st = Station.searchIndex(my + getVY(dir), mx + getVX(dir));
            if (-1 != st)
            {
                return st;
            }
            dir = (Train.getAngle8(n) + 6) & 7;
            st = Station.searchIndex(my + getVY(dir), mx + getVX(dir));
            if (-1 != st)
            {
                return st;
            }
        }
        return -1;
    }
    public void addFund(long l)
    {
        // Positive amounts add to the three income counters and negative ones to the three expense
        // counters as a magnitude, truncated to int.
        if (l >= 0)
        {
            m_sdwa[0] = (int)(m_sdwa[0] + l);
            m_sdwa[1] = (int)(m_sdwa[1] + l);
            m_sdwa[2] = (int)(m_sdwa[2] + l);
        }
        else
        {
            m_sdwa[6] = (int)(m_sdwa[6] - l);
            m_sdwa[7] = (int)(m_sdwa[7] - l);
            m_sdwa[8] = (int)(m_sdwa[8] - l);
        }
        setFund(m_la[1] + l);
    }
    public void setFund(long l)
    {
        m_la[1] = l;
        // The stored fund is then passed on through the overload without arguments.
        setFund();
    }
    public void setMapTyp(int y, int x, int t, int p)
    {
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            return;
        }
        // Type and prm are always written together, so the two-argument form resets prm to 0; the
        // 3D model of the cell is then refreshed.
        m_sbaMapTyp[y * 176 + x] = (sbyte)t;
        m_sbaMapPrm[y * 176 + x] = (sbyte)p;
        setMapTyp3D(y, x);
    }
    public void setMapTyp(int y, int x, int t)
    {
        setMapTyp(y, x, t, 0);
    }
    public void addMapPrm(int y, int x, int a)
    {
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            return;
        }
        // Sums outside -128..127 wrap when cast back to sbyte.
        m_sbaMapPrm[y * 176 + x] = (sbyte)(m_sbaMapPrm[y * 176 + x] + a);
    }
    public void addMapPr2(int y, int x, int a)
    {
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            return;
        }
        m_sbaMapPr2[y * 176 + x] = (sbyte)(m_sbaMapPr2[y * 176 + x] + a);
    }
    public void setMapPrm(int y, int x, int p)
    {
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            return;
        }
        m_sbaMapPrm[y * 176 + x] = (sbyte)p;
    }
    public void setMapPr2(int y, int x, int p)
    {
        if (y < 0 || y >= 176 || x < 0 || x >= 176)
        {
            return;
        }
        m_sbaMapPr2[y * 176 + x] = (sbyte)p;
    }
    public void addMapVal(int yx, int a)
    {
        setMapVal(yx, m_sbaMapVal[yx] + a);
    }
    public void setMapVal(int yx, int p)
    {
        int y = yx / 176;
        int x = yx % 176;
        // For types 0, 4 and 6, the asset total tracks the land value change. For example, a value
        // going from 8 to 9 raises assets from 128 to 139.
        switch (getMapTyp(y, x))
        {
        case 0:
        case 6:
        case 4:
            m_la[3] = m_la[3] - getLandValue(y, x);
            m_la[3] = m_la[3] + getLandValue(p);
            break;
        default:
            break;
        }
        m_sbaMapVal[yx] = (sbyte)p;
    }
    public void setPrimitiveTrainClr(int c)
    {
        // The first five faces of the shared train model take the colour.
        int[] colors = m_prTrain.getColorArray();
        colors[4] = c;
        colors[3] = c;
        colors[2] = c;
        colors[1] = c;
        colors[0] = c;
    }
    public void startWndYesNo()
    {
        // Opens with option 0 chosen and focus on the yes/no row.
        m_bYesNo = 1;
        TUWnd2.m_ia2Pos[m_iWndYesNo] = 0;
        m_iYesNoY = 0;
        TUWnd.swapTextColor(m_iWndYesNo, 0);
    }
    public void to2D()
    {
        if (m_sba[6] == 0)
        {
            return;
        }
        m_sba[6] = 0;
    }
    public int nextVector(int d, int v)
    {
        // Returns the next set direction bit after v, wrapping past 7; for example, d = 17 with v
        // = 0 gives 4. d must contain at least one of bits 0..7, or the loop never ends.
        do
        {
            v = v + 1;
            if (v == 8)
            {
                v = 0;
            }
        }
        while (0 == (1 << v & d));
        return v;
    }
    /// <summary>
    /// Static and sized 19 to match initKey and m_scanKey; processIMEEvent and paint also share the
    /// static IME fields across instances.
    /// </summary>
    public static int[] m_iaKA = new int[19];
    public static sbyte[] m_sbaKey = new sbyte[19];
    public static short[] m_swaKey = new short[19];
    public static readonly J_String m_sIME = new J_String();
}
