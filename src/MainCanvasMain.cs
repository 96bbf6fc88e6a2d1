internal partial class MainCanvas
{
    public GLContext m_gl = new GLContext();
    public static readonly int[] m_iaFormMinutes = { 0, 1, 2, 3, 5, 10 };
    public override void frame()
    {
        // The milliseconds since the last tick drive the key repeat, the message timeout and the
        // rest of this frame.
        uint now = Module1.timeGetTime();
        int ms = (int)(now - m_dwCount);
        m_dwCount = now;
        // While the left button is held, m_iMouseL counts the ticks since the press. OnMouseUp
        // sets it to -1, and that value is reset to 0 at the end of the tick, so handlers see a
        // release on exactly one frame.
        if (m_iMouseL > 0)
        {
            m_iMouseL = 1 + m_iMouseL;
        }
        m_scanKey(ms);
        // A timed message runs out after its milliseconds have passed, and the screen is redrawn
        // without it.
        if (m_iMsgWait > 0)
        {
            m_iMsgWait = m_iMsgWait - ms;
            if (m_iMsgWait <= 0)
            {
                m_iMsgWait = 0;
                repaint();
            }
        }
        // Text typed into the input box goes to the field being edited. In state 13 that is the
        // nickname, and the ranking entry window shows it. A login row of -2 means the ID. Any
        // other row means the password.
        if (0 != m_b2IME)
        {
            m_b2IME = 0;
            if (13 == m_iState)
            {
                m_sNickName = new J_String(m_sIME);
                TUWnd.setString(m_iWndEntryMain, 1, m_sNickName);
            }
            else if (-2 == m_iYesNoY)
            {
                setSByteA(LoginID, m_sIME);
            }
            else
            {
                setSByteA(LoginPass, m_sIME);
            }
            repaint();
        }
        // State machine. State 0 retries initFont each tick until it succeeds. State 1 builds the
        // windows and 3D data once and then opens the title menu (state 2). State 11 is play. All
        // other states belong to the title and ranking screens.
        switch (m_iState)
        {
        case 0:
            initKey();
            if (0 != initFont())
            {
                m_iState = 1;
            }
            break;
        case 1:
            renewBlockSize(0);
            createWindows();
            create3D();
            m_iState = 2;
            repaint();
            break;
        case 11:
            checkGameKey();
            // checkGameKey can leave play, for example through Function > Title, so the game only
            // advances if the state is still 11.
            if (11 == m_iState)
            {
                runGame();
            }
            break;
        default:
            checkTitleKey();
            break;
        }
        // The screen is redrawn every tick while keys 4/5 or the mouse are active, and in the
        // login and network states 6-10, so messages appear before a blocking request runs.
        if (0 != m_sbaKey[4] + m_sbaKey[5] + m_iMouseL + m_iMouseR || 5 < m_iState && m_iState < 11)
        {
            repaint();
        }
        if (-1 == m_iMouseL)
        {
            m_iMouseL = 0;
        }
        m_iMouseR = 0;
        m_iMouseWheel = 0;
        // Painting happens at most once per tick, after all input and state changes.
        if (0 != m_bRepaintReq)
        {
            m_bRepaintReq = 0;
            paint(m_gBuf);
        }
    }
    public void runGame()
    {
        // In Follow mode the cursor moves to the locked train on every tick.
        if (0 != m_bTrainLock)
        {
            setCursorTrain(Train.toIndex(m_iTrainNo));
        }
        // The clock moves only when it is not paused (m_sba[2]) and the interval from getRRate has
        // passed. Each step adds 60000 to m_iNextCount and takes back what nextFrame used, so
        // leftover time carries into the next step instead of being lost.
        if (0 == m_sba[2] && Module1.timeGetTime() - m_dwLastRefresh >= (uint)getRRate())
        {
            m_iNextCount = m_iNextCount + 60000;
            m_iNextCount = m_iNextCount - nextFrame(m_iNextCount);
            // Once the game clock m_la[0] reaches this limit the game ends.
            if (m_la[0] >= 165542400000L)
            {
                endGame();
            }
            repaint();
        }
    }
    public void endGame()
    {
        // Rows 3-5 of the rank window show fund (m_la[1]), the assets counted in m_la[3], and
        // their sum.
        TUWnd.setString(m_iWndRank, 3, new J_String(string.Format("{0:#,0}", m_la[1])));
        TUWnd.setString(m_iWndRank, 4, new J_String(string.Format("{0:#,0}", m_la[3])));
        TUWnd.setString(m_iWndRank, 5, new J_String(string.Format("{0:#,0}", m_la[1] + m_la[3])));
        closeMenus();
        // m_la[4] is set to the starting fund by newGame, so a ranking entry is offered only when
        // fund plus assets beats it. With 5,000,000 to start, a total of 6,000,000 asks; 4,000,000
        // goes straight to state 14.
        if (m_la[4] < m_la[1] + m_la[3])
        {
            m_iState = 12;
            startWndYesNo();
        }
        else
        {
            m_iState = 14;
        }
    }
    public void checkTitleKey()
    {
        int r;
        switch (m_iState)
        {
        // Title menu: Start opens the New game / Continue menu. Others opens the logged-in menu
        // (state 7) or the login menu (state 4), depending on m_bLogin.
        case 2:
            r = checkWndKey(m_iWndTitleMenu);
            if (1 == r)
            {
                m_iState = 3;
            }
            else if (2 == r)
            {
                m_iState = 0 != m_bLogin ? 7 : 4;
            }
            break;
        case 3:
            r = checkWndKey(m_iWndTitleHajime);
            if (1 == r)
            {
                m_iState = 10;
            }
            else if (2 == r)
            {
                // A save that fails to load returns to the title menu with a message instead of
                // starting a game.
                if (0 != loadGame())
                {
                    startGame();
                }
                else
                {
                    putMsg(new J_String("No saved game"), 3000);
                    m_iState = 2;
                }
            }
            else if (r < 0)
            {
                m_iState = 2;
            }
            break;
        case 4:
        case 7:
            // Menu A (state 4) has two rows and menu B (state 7) has three. So r == 3 can only
            // come from menu B, and both Ranking rows reach showRanking.
            r = checkWndKey(4 == m_iState ? m_iWndTitleSonotaA : m_iWndTitleSonotaB);
            if (4 == m_iState && 1 == r)
            {
                m_iState = 5;
                startWndYesNo();
            }
            else if (4 == m_iState && 2 == r || 3 == r)
            {
                showRanking();
            }
            else if (7 == m_iState && r > 0)
            {
                // State 8 uploads and state 9 downloads. The request runs on the next tick, after
                // this message has had a chance to be painted.
                putMsg(new J_String(1 == r ? "Sending..." : "Receiving..."), 100000);
                m_iState = 7 + r;
            }
            else if (r < 0)
            {
                m_iState = 2;
            }
            break;
        case 5:
            // Pressing key 4 on the ID or password row opens the input box with the current value.
            // Its result comes back through frame's m_b2IME branch.
            if (m_sbaKey[4] == 1 && 0 != m_iYesNoY)
            {
                openIME(-2 == m_iYesNoY ? "ID" : "Password", -2 == m_iYesNoY ? new J_String(LoginID) : new J_String(LoginPass));
                break;
            }
            r = checkYesNoKey(m_iWndTitleLogin, 1);
            if (1 == r)
            {
                putMsg(new J_String("Logging in..."), 100000);
                m_iState = 6;
            }
            else if (0 != r)
            {
                m_iYesNoY = 0;
                m_iState = 4;
            }
            break;
        case 6:
            // State goes back to the login window before the request, so a failed login leaves the
            // user there with the yes/no window restarted.
            m_iState = 5;
            repaint();
            if (0 != netRequest("login", new J_String(), new sbyte[0], null))
            {
                m_bLogin = 1;
                m_iMsgWait = 0;
                m_iState = 7;
            }
            else
            {
                startWndYesNo();
            }
            break;
        case 8:
            m_iState = 7;
            // Without a local save.dat there is nothing to upload.
            if (!System.IO.File.Exists("save.dat"))
            {
                putMsg(new J_String("No saved game"), 3000);
            }
            else if (0 != netRequest("save", new J_String(), readSave(), null))
            {
                putMsg(new J_String("Saved to the server"), 3000);
            }
            break;
        case 9:
            m_iState = 7;
            System.IO.MemoryStream data = new System.IO.MemoryStream();
            if (0 != netRequest("load", new J_String(), new sbyte[0], data))
            {
                // save.dat is overwritten only after the download succeeded, so a failed request
                // leaves the old local save.
                System.IO.File.WriteAllBytes("save.dat", data.ToArray());
                putMsg(new J_String("Loaded: Start > Continue plays it"), 3000);
            }
            break;
        case 10:
            newGame();
            startGame();
            break;
        case 12:
            // Yes opens the nickname entry (13) and No skips to the results screen (14).
            r = checkYesNoKey(0, 0);
            if (1 == r)
            {
                m_iState = 13;
            }
            else if (0 != r)
            {
                m_iState = 14;
            }
            break;
        case 13:
            r = checkWndKey(m_iWndEntryCmd);
            if (1 == r)
            {
                openIME("Nickname", m_sNickName);
            }
            else if (2 == r)
            {
                // The score (fund plus assets) goes as the header parameter and the nickname bytes
                // as the body.
                if (0 != netRequest("entry", new J_String((m_la[1] + m_la[3]).ToString()), m_sNickName.getBytes(), null))
                {
                    showRanking();
                }
                else
                {
                    m_iState = 2;
                }
            }
            else if (r < 0)
            {
                m_iState = 14;
            }
            break;
        default:
            // Any other state, such as 14 or 15, returns to the title menu on key 4, key 5 or a
            // left click.
            if (m_sbaKey[4] == 1 || m_sbaKey[5] == 1 || 0 != isMouseClickL())
            {
                m_iState = 2;
            }
            break;
        }
    }
    public sbyte[] readSave()
    {
        byte[] bytes = System.IO.File.ReadAllBytes("save.dat");
        sbyte[] result = new sbyte[bytes.Length];
        System.Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
        return result;
    }
    public void showRanking()
    {
        System.IO.MemoryStream data = new System.IO.MemoryStream();
        if (0 != netRequest("rank", new J_String(), new sbyte[0], data))
        {
            // The answer is UTF-8 text with one entry per line, and blank lines are dropped. An
            // answer "a\nb\n" gives rows "1. a" and "2. b", starting at row 1 under the title.
            string[] lines = System.Text.Encoding.UTF8.GetString(data.ToArray()).Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            TUWnd.setSize(m_iWndRankResultMain, 1);
            for (int i = 0; i < lines.Length; i++)
            {
                TUWnd.setString(m_iWndRankResultMain, 1 + i, new J_String((1 + i) + ". " + lines[i]));
            }
            m_iState = 15;
        }
        else if (7 != m_iState)
        {
            m_iState = 2;
        }
    }
    /// <summary>
    /// Returns 1 when the POST succeeded. When answer is given, the response body is copied into
    /// it. Only a WebException is caught here.
    /// </summary>
    public unsafe byte netRequest(string cmd, J_String prm, sbyte[] data, System.IO.Stream answer)
    {
        byte result = 0;
        sbyte[] apl = new sbyte[8];
        sbyte[] command = new sbyte[8];
        J_String header = null;
        // The application and command names go into fixed 8-byte fields for getPostHed to build
        // the header.
        setSByteA(apl, new J_String("rail"));
        setSByteA(command, new J_String(cmd));
        fixed (sbyte* a = apl, c = command)
        {
            getPostHed(ref header, a, c, prm);
        }
        HttpConnection hc = new HttpConnection(header, data);
        try
        {
            if (null == answer)
            {
                saveGameNet_read_close(hc);
            }
            else
            {
                InputStream input = hc.openInputStream();
                sbyte[] by = new sbyte[4096];
                // Copies in 4096-byte chunks. InputStream.read returns 0 only when the body has
                // ended.
                for (int n = input.read(by); n > 0; n = input.read(by))
                {
                    byte[] bytes = new byte[n];
                    System.Buffer.BlockCopy(by, 0, bytes, 0, n);
                    answer.Write(bytes, 0, n);
                }
                input.close();
                hc.close();
            }
            result = 1;
        }
        catch (System.Net.WebException e)
        {
            // A WebException with no Response means no HTTP answer came back. One with a Response
            // is an HTTP error status from the server.
            putMsg(new J_String(null == e.Response ? "No server" : "Refused: wrong ID or password, or nothing saved"), 3000);
        }
        return result;
    }
    public void startGame()
    {
        // Starts play with nothing selected: no start cell, no arrow choice, no train and the
        // cursor shown.
        m_iState = 11;
        m_iFY = -1;
        m_iArrow = -1;
        m_iTrainNo = -1;
        m_bCursor = 1;
        m_iNextCount = 0;
        // -1 for day, month and year keeps putDT from treating the first call as a rollover.
        m_iBeforeDay = -1;
        m_iBeforeMonth = -1;
        m_iBeforeYear = -1;
        m_dwLastRefresh = Module1.timeGetTime();
        closeMenus();
        // Recolours each of the 176x176 map cells into the 3D ground, since a loaded or new map
        // replaces all cell types.
        for (int yx = 0; yx < 30976; yx++)
        {
            setMapTyp3D(yx / 176, yx % 176);
        }
        renewBlockSize(0);
        putDT();
        repaint();
    }
    public void newGame()
    {
        // The random seed comes from the clock and falls in 1..1048575, so it is never 0.
        RND_type = (int)(Module1.timeGetTime() % 1048575) + 1;
        RND_count = 1;
        m_sba = new sbyte[12];
        m_swa = new short[8];
        m_sdwa = new int[12];
        m_la = new long[5];
        // Resizing each table to 0 empties it. The junction arrays are cleared before Bunki.init.
        Station.resize(0);
        Form.resize(0);
        Train.resize(0);
        Rail.resize(0);
        Bunki.m_y = null;
        Bunki.m_x = null;
        Bunki.m_sbaDia = null;
        Bunki.init(128);
        createMap();
        for (int i = 0; i < BuyTrainClr.Length; i++)
        {
            BuyTrainClr[i] = 16711680;
        }
        // m_la[0] is the game clock in milliseconds, which putDT reads through Calendar. m_la[1]
        // is the fund, and m_la[4] keeps the starting fund as the bar for a ranking entry.
        m_la[0] = 7776000000L;
        m_la[1] = 5000000L;
        m_la[4] = m_la[1];
        // m_sba[4]=1 picks the "Fund" row of the Balance menu, and m_sba[10]=3 picks "Normal"
        // speed, because those menus store the row minus 1.
        m_sba[4] = 1;
        m_sba[10] = 3;
        m_swa[1] = 12;
        // m_swa[4] and m_swa[5] are the cursor's map row and column, here cell 88,88 of the
        // 176x176 map.
        m_swa[4] = 88;
        m_swa[5] = 88;
        m_swa[6] = 5664;
        m_swa[7] = 5664;
        m_lSaveDT = 0;
    }
    public byte loadGame()
    {
        byte result = 0;
        try
        {
            DataInputStream dis = new DataInputStream(new System.IO.FileStream("save.dat", System.IO.FileMode.Open, System.IO.FileAccess.Read));
            // The records are read in getSaveAry's order into the arrays it lists. setSaveAry
            // applies them only after every record was read, so a short or missing file returns 0
            // and leaves the game as it was.
            MTP[] mtpa = getSaveAry();
            try
            {
                for (int i = 0; i < mtpa.Length; i++)
                {
                    SPRead(dis, mtpa[i]);
                }
            }
            finally
            {
                dis.close();
            }
            setSaveAry(mtpa);
            // m_lSaveDT holds the game time of the last save or load.
            m_lSaveDT = m_la[0];
            result = 1;
        }
        catch (System.Exception)
        {
        }
        return result;
    }
    public void saveGame(int kind, int n)
    {
        try
        {
            // FileMode.Create truncates any earlier save before the records are written.
            DataOutputStream dos = new DataOutputStream(new System.IO.FileStream("save.dat", System.IO.FileMode.Create));
            MTP[] mtpa = getSaveAry();
            for (int i = 0; i < mtpa.Length; i++)
            {
                SPWrite(dos, mtpa[i]);
            }
            dos.close();
            m_lSaveDT = m_la[0];
            // Kind 2 saves without showing the "Saved" message.
            if (2 != kind)
            {
                putMsg(new J_String("Saved"), 2000);
            }
        }
        catch (System.Exception)
        {
            putMsg(new J_String("Can't save"), 3000);
        }
    }
    public MTP[] getSaveAry()
    {
        // This list is the save file's layout: load and save both walk it in order and by array
        // size. Adding, removing or reordering entries makes older save.dat files unreadable.
        return new MTP[]
        {
            new MTP("sba", m_sba), new MTP("swa", m_swa), new MTP("sdwa", m_sdwa), new MTP("la", m_la),
            new MTP("MapTyp", m_sbaMapTyp), new MTP("MapPrm", m_sbaMapPrm), new MTP("MapPr2", m_sbaMapPr2), new MTP("MapVal", m_sbaMapVal),
            new MTP("BDia", Bunki.m_sbaDia), new MTP("BY", Bunki.m_y), new MTP("BX", Bunki.m_x), new MTP("RndMap", RndMap),
            new MTP("SY", Station.m_Y), new MTP("SX", Station.m_X), new MTP("PDH", Station.m_PDH), new MTP("PDO", Station.m_PDO),
            new MTP("PLM", Station.m_PLM), new MTP("PTM", Station.m_PTM), new MTP("aSS", Station.m_aSS),
            new MTP("Tn", Train.m_n), new MTP("aRN", Train.m_aRN), new MTP("aRP", Train.m_aRP), new MTP("NF", Train.m_NF),
            new MTP("NP", Train.m_NP), new MTP("aPaH", Train.m_aPaH), new MTP("aPaO", Train.m_aPaO), new MTP("SP", Train.m_SP),
            new MTP("Typ", Train.m_Typ), new MTP("Clr", Train.m_Clr), new MTP("IncD", Train.m_IncomeD), new MTP("IncM", Train.m_IncomeM),
            new MTP("IncY", Train.m_IncomeY), new MTP("aMY", Train.m_aMY), new MTP("aMX", Train.m_aMX), new MTP("aRY", Train.m_aRY),
            new MTP("aRX", Train.m_aRX), new MTP("BuyClr", BuyTrainClr), new MTP("FY", Rail.m_iFY), new MTP("FX", Rail.m_iFX),
            new MTP("TY", Rail.m_iTY), new MTP("TX", Rail.m_iTX), new MTP("Fst", Form.m_station), new MTP("Frl", Form.m_rail),
            new MTP("Frp", Form.m_rp), new MTP("FDD", Form.m_DD), new MTP("Fmy", Form.m_my), new MTP("Fmx", Form.m_mx)
        };
    }
    public int createMenu(int y, int x, string[] texts)
    {
        // A menu has one row per text. Swapping the text colour of row 0 marks the first item, as
        // closeMenus and the train list do for the current row.
        int wnd = TUWnd.create(y, x, 0, 0, texts.Length, texts);
        TUWnd.swapTextColor(wnd, 0);
        return wnd;
    }
    public void createWindows()
    {
        int w = getWidth();
        int h = getHeight();
        int fs = getFontSize();
        // Windows are placed as fractions of the client area. At 800x600 sub is 160, and the title
        // menu sits at y 300, x 320.
        int sub = w / 5;
        m_iWndBG = TUWnd.create(0, 0, w, h, 1, new string[] { "" });
        m_iWndTitleBG = TUWnd.create(h / 5, w / 3, w / 3, 0, 2, new string[] { "Railway Company", "1970/04/01 - 1975/04/01" });
        m_iWndTitleMenu = createMenu(h / 2, w * 2 / 5, new string[] { "Start", "Others" });
        m_iWndTitleHajime = createMenu(h / 2, w * 2 / 5, new string[] { "New game", "Continue" });
        m_iWndTitleSonotaA = createMenu(h / 2, w * 2 / 5, new string[] { "Login", "Ranking" });
        m_iWndTitleSonotaB = createMenu(h / 2, w * 2 / 5, new string[] { "Save to server", "Load from server", "Ranking" });
        m_iWndTitleLogin = TUWnd.create(h * 2 / 5, w / 4, w / 2, 0, 2, new string[] { "ID", "Password", ":", ":", "", "" });
        m_iWndMsg = TUWnd.create(fs * 2, 8, w - 16, 0, 1, new string[] { "" });
        m_iWndDate = TUWnd.create(0, 0, 0, 0, 1, new string[] { "" });
        m_iWndTime = TUWnd.create(0, -1, 0, 0, 1, new string[] { "" });
        m_iWndFund = TUWnd.create(h, 0, 0, 0, 3, new string[] { "" });
        m_iWndCmd = createMenu(fs * 4, 8, new string[] { "Rail", "Train", "Station", "Land", "Function" });
        m_iWndCRail = createMenu(fs * 4, sub, new string[] { "Build", "Remove", "Point" });
        m_iWndCTrain = createMenu(fs * 4, sub, new string[] { "Buy", "List" });
        m_iWndCStation = createMenu(fs * 4, sub, new string[] { "Build", "Remove", "Dia" });
        m_iWndCTochi = createMenu(fs * 4, sub, new string[] { "Buy", "Sell" });
        m_iWndCFunc = createMenu(fs * 4, sub, new string[] { "Balance", "Speed", "Font", "2D/3D", "Save", "Auto save", "Pause", "Title" });
        m_iWndCFCBalance = createMenu(fs * 4, sub * 2, new string[] { "Off", "Fund", "Fund, income", "Fund, income, costs", "Assets" });
        m_iWndCFCRRate = createMenu(fs * 4, sub * 2, new string[] { "Fastest", "Very fast", "Fast", "Normal", "Slow", "Very slow", "Slowest" });
        m_iWndCFCFont = createMenu(fs * 4, sub * 2, new string[] { "Medium", "Small", "Tiny" });
        // The dia window is sized in dia cells: 54 columns cover the 48 half-hour slots plus the
        // offset of 4 that putDiaData uses, and 7 rows cover the title, the 5-step bars and a
        // margin.
        m_iWndDia = TUWnd.create(fs * 2, m_iDiaSizeX * 2, m_iDiaSizeX * 54, fs + m_iDiaSizeY * 7, 1, new string[] { "Dia (left/right: half hour)" });
        m_iWndDiaTime = TUWnd.create(fs * 3 + m_iDiaSizeY * 7, m_iDiaSizeX * 2, 0, 0, 1, new string[] { "" });
        m_iWndPointCmd = createMenu(fs * 5 + m_iDiaSizeY * 7, m_iDiaSizeX * 2, new string[] { "Straight", "Branch" });
        m_iWndFormCmd = createMenu(fs * 5 + m_iDiaSizeY * 7, m_iDiaSizeX * 2, new string[] { "Pass", "1 min", "2 min", "3 min", "5 min", "10 min" });
        m_iWndStationState = TUWnd.create(fs * 5 + m_iDiaSizeY * 7, sub * 2, 0, 0, 4, new string[] { "" });
        m_iWndTrainList = TUWnd.create(fs * 4, w * 3 / 10, 0, 0, 8, new string[] { "" });
        m_iWndTrainCmd = createMenu(fs * 4, -8, new string[] { "Place", "Direction", "Reverse", "Follow", "Sell" });
        m_iWndTrainState = TUWnd.create(h * 3 / 5, 8, 0, 0, 4, new string[] { "" });
        m_iWndBuyTrain = TUWnd.create(h * 2 / 5, sub, 0, 0, 2, new string[] { "Type", "Colour" });
        m_iWndYesNo = TUWnd.create(h * 3 / 5, w * 2 / 5, 0, 0, 1, new string[] { "Yes", "No" });
        m_iWndRank = TUWnd.create(h / 4, w / 4, w / 2, 0, 3, new string[] { "Fund", "Assets", "Total" });
        m_iWndEntryMain = TUWnd.create(0, 0, w, h, 2, new string[] { "Ranking entry: choose a nickname and send it", "" });
        m_iWndEntryCmd = createMenu(h / 2, w / 4, new string[] { "Nickname", "Send" });
        m_iWndRankResultMain = TUWnd.create(0, 0, w, h, 11, new string[] { "Ranking" });
        m_iWndRankResultCmd = createMenu(h - fs * 3, w / 4, new string[] { "Back" });
        m_sNickName = new J_String();
        m_iDiaPS = 1;
        m_iDiaPF = -1;
    }
    public int[] createBox(int w, int d, int h)
    {
        // Each face is 13 ints: a count of 4 and then four x,y,z corners. Four side faces fill
        // offsets 0-51 and the top fills 52-64. No bottom face is built.
        int[] ia = new int[5 * 13];
        int[] xs = { -w, w, w, -w, -w };
        int[] ys = { -d, -d, d, d, -d };
        for (int f = 0; f < 4; f++)
        {
            // Side f runs from corner f to corner f+1 of the rectangle, from z 0 up to h. The
            // fifth entry of xs and ys closes the loop back to the first corner.
            int[] face = { 4, xs[f], ys[f], 0, xs[f + 1], ys[f + 1], 0, xs[f + 1], ys[f + 1], h, xs[f], ys[f], h };
            System.Array.Copy(face, 0, ia, f * 13, 13);
        }
        int[] top = { 4, -w, -d, h, w, -d, h, w, d, h, -w, d, h };
        System.Array.Copy(top, 0, ia, 52, 13);
        return ia;
    }
    public void create3D()
    {
        m_trans = new Transform();
        // One flat quad lies 16 units below the ground and reaches past the map on every side.
        m_prSea = createPrimitive(new int[] { 4, -4096, -4096, -16, 15360, -4096, -16, 15360, 15360, -16, -4096, 15360, -16 }, 2113696, 4);
        m_praGround = new Primitive[484];
        // The 176x176 map is split into 22x22 blocks of 8x8 cells, each cell 64 units wide. Block
        // b=23 covers cells y 8-15, x 8-15.
        for (int b = 0; b < 484; b++)
        {
            int[] ia = new int[64 * 13];
            for (int c = 0; c < 64; c++)
            {
                int x = (b % 22 * 8 + c % 8) * 64;
                int y = (b / 22 * 8 + c / 8) * 64;
                int[] face = { 4, x, y, 0, x + 64, y, 0, x + 64, y + 64, 0, x, y + 64, 0 };
                System.Array.Copy(face, 0, ia, c * 13, 13);
            }
            m_praGround[b] = createPrimitive(ia, 0, 4);
        }
        m_praBuilding = new Primitive[48];
        m_graBuilding = new Group[24];
        for (int t = 0; t < 24; t++)
        {
            // Types 0-11 use 16-wide boxes 12+6t high. Types 12-23 use 24-wide boxes 12+16(t-12)
            // high. Type t=13 gives 24x24 and height 28, coloured with getMapColor(20).
            m_graBuilding[t] = createGroup_main(t, createBox(16 + t / 12 * 8, 16 + t / 12 * 8, 12 + t % 12 * (6 + t / 12 * 10)), getMapColor(t + 7));
        }
        m_prTrain = createPrimitive(createBox(28, 10, 16), 0, 4);
        m_prRail = createPrimitive(new int[] { 4, -32, -6, 1, 32, -6, 1, 32, 6, 1, -32, 6, 1 }, 8421504, 4);
        m_prPlatform = createPrimitive(createBox(28, 28, 6), 13684944, 4);
        m_prCursorP = new Primitive(3, 2560, 1);
        m_prCursorW = new Primitive(1, 2560, 12);
    }
    public void setMapTyp3D(int y, int x)
    {
        if (null != m_praGround)
        {
            // The cell's block is y/8*22+x/8 and its face within the block is y%8*8+x%8. Cell
            // y=10, x=17 is block 24, face 17. Before create3D has run there is no ground, so the
            // call does nothing.
            m_praGround[y / 8 * 22 + x / 8].getColorArray()[y % 8 * 8 + x % 8] = getMapColor(getMapTyp(y, x));
        }
    }
    public int getMapColor(int typ)
    {
        int result;
        // Types 19 and up shade by step: type 19 gives RGB 60,100,170, and each step adds 12 to
        // green and 7 to blue.
        if (typ >= 19)
        {
            result = 60 << 16 | 100 + (typ - 19) * 12 << 8 | 170 + (typ - 19) * 7;
        }
        else if (typ >= 7)
        {
            // Types 7-18 shade from RGB 200,130,60, and each step adds 5 to red and takes 8 from
            // green. Type 8 gives 205,122,60.
            result = 200 + (typ - 7) * 5 << 16 | 130 - (typ - 7) * 8 << 8 | 60;
        }
        else
        {
            // Types 0-6 take a fixed colour each. A negative type would fail here.
            result = new int[] { 10514512, 10263660, 5808192, 2123816, 10514512, 8947848, 13684944 }[typ];
        }
        return result;
    }
    public void closeMenus()
    {
        // The train list's highlighted row is swapped back before the list is closed.
        if (0 != m_bTrain)
        {
            TUWnd.swapTextColor(m_iWndTrainList, m_iTrainC);
        }
        m_bCmd = 0;
        m_bCRail = 0;
        m_bCTrain = 0;
        m_bCStation = 0;
        m_bCTochi = 0;
        m_bCFunc = 0;
        m_bCFCBalance = 0;
        m_bCFCRRate = 0;
        m_bCFCFont = 0;
        m_bTrain = 0;
        m_bTrainCmd = 0;
        m_bPointDia = 0;
        m_bPointCmd = 0;
        m_bFormDia = 0;
        m_bFormCmd = 0;
        m_bBuyTrain = 0;
        m_bYesNo = 0;
        m_bTrainLock = 0;
        m_iCmdNow = 0;
    }
    public void askYesNo(int cmd, string text)
    {
        // The command is remembered so a Yes can carry it out through doCommand.
        m_iCmdNow = cmd;
        putMsg(new J_String(text), 100000);
        startWndYesNo();
    }
    public void checkGameKey()
    {
        int r;
        // n is the table index of the chosen train number, used by the arrow, train command and
        // sell paths.
        int n = Train.toIndex(m_iTrainNo);
        // Only one input mode is handled per tick, in this order: buy dialog, yes/no, direction
        // choice, junction dia, platform dia, train commands, train list, menus, map cursor.
        if (0 != m_bBuyTrain)
        {
            r = checkYesNoKey(m_iWndBuyTrain, 1);
            if (1 == r)
            {
                putMsg(new J_String(0 != buyTrain() ? "Bought train No." + (m_iTrainC + m_iTrainS) : "Can't buy"), 3000);
                putTrainList();
            }
            if (0 != r)
            {
                m_bBuyTrain = 0;
                m_bYesNo = 0;
                m_iYesNoY = 0;
            }
        }
        else if (0 != m_bYesNo)
        {
            r = checkYesNoKey(0, 0);
            if (1 == r)
            {
                doCommand(n);
            }
            if (0 != r)
            {
                m_iMsgWait = 0;
                // Rail building (1) and land buy/sell (5, 6) stay active after the answer, so the
                // user can keep building from the new end or choose another area.
                if (1 != m_iCmdNow && 5 != m_iCmdNow && 6 != m_iCmdNow)
                {
                    m_iCmdNow = 0;
                }
            }
        }
        else if (-1 != m_iArrow)
        {
            r = checkArrowKey();
            // In Place (command 9) the train goes onto the rail that leaves the cursor cell in the
            // chosen direction, if one does. Otherwise the choice only sets the train's direction.
            if (1 == r && 9 == m_iCmdNow && -1 != Rail.searchArrow(getRYfromMYC(m_swa[4]), getRXfromMXC(m_swa[5]), getVY(m_iArrow), getVX(m_iArrow)))
            {
                Train.setRail(n, getRYfromMYC(m_swa[4]), getRXfromMXC(m_swa[5]), getVY(m_iArrow), getVX(m_iArrow));
            }
            else if (1 == r)
            {
                Train.setArrow(n, getVY(m_iArrow), getVX(m_iArrow));
            }
            if (0 != r)
            {
                m_iArrow = -1;
                m_iCmdNow = 0;
                m_iTrainNo = -1;
                repaint();
            }
        }
        else if (0 != m_bPointDia)
        {
            r = checkDiaKey(m_iWndPointCmd);
            if (r > 0)
            {
                // The chosen row minus 1 (0 Straight, 1 Branch) becomes the junction's bit for the
                // current half-hour slot. The bit index is junction*48 plus the slot.
                setABit(Bunki.m_sbaDia, searchPointIndex() * 48 + m_iDiaPos, r - 1);
            }
            else if (r < 0)
            {
                m_bPointDia = 0;
                m_bPointCmd = 0;
            }
        }
        else if (0 != m_bFormDia)
        {
            r = checkDiaKey(m_iWndFormCmd);
            if (r > 0)
            {
                // Rows map through m_iaFormMinutes: Pass gives 0, "5 min" (row 5) gives 5, "10
                // min" (row 6) gives 10.
                Form.m_DD[searchFormIndex() * 48 + m_iDiaPos] = (sbyte)m_iaFormMinutes[r - 1];
            }
            else if (r < 0)
            {
                m_bFormDia = 0;
                m_bFormCmd = 0;
            }
        }
        else if (0 != m_bTrainCmd)
        {
            r = checkWndKey(m_iWndTrainCmd);
            // Direction, Reverse and Follow need a placed train. Place (1) and Sell (5) do not.
            if (r > 1 && 0 == Train.isArrange(n) && 5 != r)
            {
                putMsg(new J_String("The train is not placed"), 3000);
            }
            else if (1 == r)
            {
                closeMenus();
                m_iCmdNow = 9;
                putMsg(new J_String("Choose a rail cell for train No." + m_iTrainNo), 3000);
            }
            else if (2 == r)
            {
                closeMenus();
                setCursorTrain(n);
                m_iCmdNow = 10;
                m_iArrow = nextVector(getMapPrm(m_swa[4], m_swa[5]), 7);
            }
            else if (3 == r)
            {
                Train.reverse(n);
            }
            else if (4 == r)
            {
                closeMenus();
                m_bTrainLock = 1;
            }
            else if (5 == r)
            {
                // A train sells for 70% of its buying cost. A cost of 10000 gives 7000.
                askYesNo(7, "Sell train No." + m_iTrainNo + " for " + getCostTrain(Train.m_Typ[n]) * 7 / 10 + "?");
            }
            else if (r < 0)
            {
                m_bTrainCmd = 0;
                m_iTrainNo = -1;
            }
        }
        else if (0 != m_bTrain)
        {
            r = checkTrainListKey();
            // Picking an empty number opens the buy dialog. Picking a used one opens the train
            // commands for that number.
            if (1 == r && 0 != Train.isNonPurchaseFromNo(m_iTrainS + m_iTrainC))
            {
                openBuyTrain();
            }
            else if (1 == r)
            {
                m_iTrainNo = m_iTrainS + m_iTrainC;
                m_bTrainCmd = 1;
            }
            else if (r < 0)
            {
                TUWnd.swapTextColor(m_iWndTrainList, m_iTrainC);
                m_bTrain = 0;
            }
        }
        else if (0 != m_bCmd)
        {
            checkCmdKey();
        }
        else
        {
            checkMapKey();
        }
    }
    public void openBuyTrain()
    {
        m_bBuyTrain = 1;
        m_iBuyTrainClr = 0;
        startWndYesNo();
    }
    public void checkCmdKey()
    {
        int r;
        int y = m_swa[4];
        int x = m_swa[5];
        int typ = getMapTyp(y, x);
        if (0 != m_bCRail)
        {
            r = checkWndKey(m_iWndCRail);
            // Build starts a rail at the cursor cell, with the cursor hidden, and checkMapKey asks
            // once the cursor has moved away.
            if (1 == r)
            {
                closeMenus();
                m_bCursor = 0;
                m_iFY = y;
                m_iFX = x;
                m_iCmdNow = 1;
            }
            else if (2 == r && 4 == typ)
            {
                askYesNo(2, "Remove the rail here for 100?");
            }
            else if (3 == r && -1 != searchPointIndex())
            {
                closeMenus();
                m_bPointDia = 1;
                m_bPointCmd = 1;
                renewDiaPos();
            }
            else if (r > 1)
            {
                // Only Remove (2) and Point (3) reach here when their checks fail.
                putMsg(new J_String(2 == r ? "No rail here" : "No junction here"), 3000);
            }
            m_bCRail = r < 0 ? 0 : m_bCRail;
        }
        else if (0 != m_bCTrain)
        {
            r = checkWndKey(m_iWndCTrain);
            if (1 == r)
            {
                m_iTrainC = 0;
                // The first empty train number from 0 is chosen. The search stops at 39, so the
                // list starts there if all earlier numbers are taken.
                for (m_iTrainS = 0; m_iTrainS < 39 && 0 == Train.isNonPurchaseFromNo(m_iTrainS); m_iTrainS++)
                {
                }
                putTrainList();
                openBuyTrain();
            }
            else if (2 == r)
            {
                m_bTrain = 1;
                m_iTrainS = 0;
                m_iTrainC = 0;
                putTrainList();
                TUWnd.swapTextColor(m_iWndTrainList, m_iTrainC);
            }
            else if (r < 0)
            {
                m_bCTrain = 0;
            }
        }
        else if (0 != m_bCStation)
        {
            r = checkWndKey(m_iWndCStation);
            // Rail cells, type 5 and station cells (types 4-6) cannot take a station.
            if (1 == r && (4 == typ || 5 == typ || 6 == typ))
            {
                putMsg(new J_String("Can't build a station here"), 3000);
            }
            else if (1 == r)
            {
                // A station costs 20000 plus the cell's land value. Type 0 cells add nothing.
                askYesNo(3, "Build a station for " + ((0 != typ ? getLandValue(y, x) : 0) + 20000) + "?");
            }
            else if (2 == r && 6 == typ)
            {
                askYesNo(4, "Remove the station for 1000?");
            }
            else if (2 == r)
            {
                putMsg(new J_String("No station here"), 3000);
            }
            else if (3 == r && -1 != searchFormIndex())
            {
                closeMenus();
                m_bFormDia = 1;
                m_bFormCmd = 1;
                renewDiaPos();
            }
            else if (3 == r)
            {
                putMsg(new J_String("No platform here"), 3000);
            }
            m_bCStation = r < 0 ? 0 : m_bCStation;
        }
        else if (0 != m_bCTochi)
        {
            r = checkWndKey(m_iWndCTochi);
            if (r > 0)
            {
                closeMenus();
                // Buy becomes command 5 and Sell command 6. m_iFT is -1 for a buy and -2 for a
                // sale, which putCursor uses to show a cost or a price.
                m_iCmdNow = 4 + r;
                m_iFT = -r;
                putMsg(new J_String("Select the first corner"), 3000);
            }
            else if (r < 0)
            {
                m_bCTochi = 0;
            }
        }
        else if (0 != m_bCFCBalance)
        {
            r = checkWndKey(m_iWndCFCBalance);
            if (r > 0)
            {
                // Each setting menu stores the row minus 1. Any answer closes it, and only r == 0
                // (no input yet) keeps it open.
                m_sba[4] = (sbyte)(r - 1);
                setFund();
            }
            m_bCFCBalance = 0 != r ? 0 : 1;
        }
        else if (0 != m_bCFCRRate)
        {
            r = checkWndKey(m_iWndCFCRRate);
            if (r > 0)
            {
                m_sba[10] = (sbyte)(r - 1);
            }
            m_bCFCRRate = 0 != r ? 0 : 1;
        }
        else if (0 != m_bCFCFont)
        {
            r = checkWndKey(m_iWndCFCFont);
            if (r > 0)
            {
                m_sba[11] = (sbyte)(r - 1);
            }
            m_bCFCFont = 0 != r ? 0 : 1;
        }
        else if (0 != m_bCFunc)
        {
            checkFuncKey();
        }
        else
        {
            r = checkWndKey(m_iWndCmd);
            m_bCRail = 1 == r ? 1 : 0;
            m_bCTrain = 2 == r ? 1 : 0;
            m_bCStation = 3 == r ? 1 : 0;
            m_bCTochi = 4 == r ? 1 : 0;
            m_bCFunc = 5 == r ? 1 : 0;
            m_bCmd = r < 0 ? 0 : 1;
        }
    }
    public void checkFuncKey()
    {
        int r = checkWndKey(m_iWndCFunc);
        m_bCFCBalance = 1 == r ? 1 : 0;
        m_bCFCRRate = 2 == r ? 1 : 0;
        m_bCFCFont = 3 == r ? 1 : 0;
        // From 2D (m_sba[6] == 0) it switches to 3D and stores the rail coordinates of the cursor
        // cell in m_swa[2] and m_swa[3].
        if (4 == r && 0 == m_sba[6])
        {
            m_sba[6] = 1;
            m_swa[2] = (short)getRYfromMYC(m_swa[4]);
            m_swa[3] = (short)getRXfromMXC(m_swa[5]);
        }
        else if (4 == r)
        {
            to2D();
        }
        else if (5 == r)
        {
            saveGame(0, 0);
        }
        else if (6 == r)
        {
            // Auto save and pause are on/off flags that flip between 0 and 1.
            m_sba[5] = (sbyte)(1 - m_sba[5]);
            putMsg(new J_String(0 != m_sba[5] ? "Auto save on" : "Auto save off"), 3000);
        }
        else if (7 == r)
        {
            m_sba[2] = (sbyte)(1 - m_sba[2]);
            putMsg(new J_String(0 != m_sba[2] ? "Paused" : "Running"), 3000);
        }
        else if (8 == r)
        {
            closeMenus();
            m_iState = 2;
        }
        else if (r < 0)
        {
            m_bCFunc = 0;
        }
    }
    public void checkMapKey()
    {
        int r = checkCursorKey();
        int y = m_swa[4];
        int x = m_swa[5];
        // In rail building a negative m_sqwCost marks a route that cannot be built. Confirming on
        // the start cell itself does nothing.
        if (1 == r && 1 == m_iCmdNow && m_sqwCost < 0)
        {
            putMsg(new J_String("Can't build here"), 3000);
        }
        else if (1 == r && 1 == m_iCmdNow && (m_iFY != y || m_iFX != x))
        {
            askYesNo(1, "Build the rail for " + m_sqwCost + "?");
        }
        else if (1 == r && m_iCmdNow >= 5 && m_iCmdNow <= 6 && -1 == m_iFY)
        {
            m_iFY = y;
            m_iFX = x;
        }
        else if (1 == r && m_iCmdNow >= 5 && m_iCmdNow <= 6)
        {
            // Land sells for 95% of its cost. A cost of 40000 sells for 38000.
            askYesNo(m_iCmdNow, (5 == m_iCmdNow ? "Buy the land for " + m_sqwCost : "Sell the land for " + m_sqwCost * 95 / 100) + "?");
        }
        else if (1 == r && 9 == m_iCmdNow && 4 == getMapTyp(y, x))
        {
            // In Place mode a rail cell opens the direction choice, starting from nextVector of
            // that cell's rail bits.
            m_iArrow = nextVector(getMapPrm(y, x), 7);
        }
        else if (1 == r && 0 == m_iCmdNow)
        {
            m_bCmd = 1;
        }
        else if (-1 == r)
        {
            m_iCmdNow = 0;
            m_iFY = -1;
            m_bCursor = 1;
            m_bTrainLock = 0;
            m_iTrainNo = -1;
        }
    }
    public void doCommand(int n)
    {
        switch (m_iCmdNow)
        {
        case 1:
            constructRail();
            // The built rail's end becomes the next start, so rails can be chained without
            // choosing the start again.
            m_iFY = m_swa[4];
            m_iFX = m_swa[5];
            break;
        case 2:
            removeRail();
            break;
        case 3:
            if (-1 == constructStation())
            {
                putMsg(new J_String("Can't build a station here"), 3000);
            }
            break;
        case 4:
            removeStation();
            break;
        case 5:
            buyTochi();
            // Clearing the corner lets the next area be chosen from scratch while the land command
            // stays active.
            m_iFY = -1;
            break;
        case 6:
            sellTochi();
            m_iFY = -1;
            break;
        case 7:
            sellTrain(n);
            m_bTrainLock = 0;
            m_iTrainNo = -1;
            m_bTrainCmd = 0;
            putTrainList();
            break;
        }
    }
    public void checkFunctionKey()
    {
        // Key 10 or the wheel turned up steps the block size by -1. Key 12 or the wheel turned
        // down steps it by +1.
        if (m_sbaKey[10] == 1 || m_iMouseWheel > 0)
        {
            renewBlockSize(-1);
            repaint();
        }
        if (m_sbaKey[12] == 1 || m_iMouseWheel < 0)
        {
            renewBlockSize(1);
            repaint();
        }
        if (m_sbaKey[8] == 1)
        {
            m_bCmd = 1;
            m_bCFunc = 1;
            repaint();
        }
    }
    protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
    {
        m_iMouseY = e.Y;
        m_iMouseX = e.X;
        m_bMouseMove = 1;
    }
    protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            m_iMouseL = 1;
            m_iMouseLY = e.Y;
            m_iMouseLX = e.X;
            // The scroll values at the press are kept, so a drag can be measured from where it
            // began.
            m_iMouseLRCY = m_swa[6];
            m_iMouseLRCX = m_swa[7];
            m_bMouseClick = 0;
            // A press moves the map cursor only during play with no menu open.
            m_bCursorMap = 11 == m_iState && 0 == m_bCmd ? 1 : 0;
        }
        else
        {
            m_iMouseR = 1;
        }
    }
    protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            m_iMouseL = -1;
        }
    }
    protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
    {
        // Each 120 of Delta is one notch. The count builds up until frame clears it at the end of
        // the tick.
        m_iMouseWheel = m_iMouseWheel + e.Delta / 120;
    }
    public int advanceTrain(int ms)
    {
        int done = 0;
        int[] ia;
        do
        {
            // Each pass gets the milliseconds it used in ia[0] and, after that, the indices of the
            // trains to handle. The loop ends when the time is used up or a pass used nothing.
            ia = advanceTrain_nextCount(ms - done);
            done = done + ia[0];
            for (int i = 1; i < ia.Length; i++)
            {
                int n = ia[i];
                int f = Train.m_NF[n];
                // A negative speed is a stop still in progress, so the train is left alone.
                if (Train.m_SP[n] < 0)
                {
                    continue;
                }
                if (0 == Train.m_NP[n] && -1 == f)
                {
                    Train.reverse(n);
                }
                else if (0 == Train.m_NP[n] || Train.m_aRP[n * 2] <= 0 && 0 != Rail.isStop(Train.m_aRN[n * 2] ^ 0x4000))
                {
                    if (0 != Train.m_NP[n])
                    {
                        Train.reverse(n);
                    }
                    // The platform's dia byte for this half-hour slot is the stop time in minutes.
                    // A stop of 3 minutes gives speed -180000, which counts the dwell in
                    // milliseconds.
                    int minutes = Form.m_DD[f * 48 + getDiaTime()];
                    if (0 != minutes && -1 != Form.getRail(f))
                    {
                        trainGetOff(n, Form.m_station[f]);
                        Train.m_SP[n] = -minutes * 60000;
                    }
                    Train.searchForm(n);
                    Train.checkStop(n);
                }
                else if (Train.m_aRP[n * 2] <= 0)
                {
                    int next = Rail.searchNext(Train.m_aRN[n * 2] ^ 0x4000);
                    if (-1 == next)
                    {
                        int[] yx = Rail.getEndYX(Train.m_aRN[n * 2] ^ 0x4000);
                        int[] na = Rail.searchRailEnd(yx);
                        int a = -1;
                        int b = -1;
                        // The two other rails at the end cell are found, leaving out the train's
                        // own rail by its low 12 bits.
                        for (int k = 0; k < na.Length; k++)
                        {
                            if ((na[k] & 0xFFF) == (Train.m_aRN[n * 2] & 0xFFF))
                            {
                                continue;
                            }
                            if (-1 == a)
                            {
                                a = na[k];
                            }
                            else
                            {
                                b = na[k];
                            }
                        }
                        // After the swap, a is the rail with the smaller angle difference from the
                        // current one, and b is the other.
                        if (Rail.diffAngle360(Train.m_aRN[n * 2], b) < Rail.diffAngle360(Train.m_aRN[n * 2], a))
                        {
                            int c = a;
                            a = b;
                            b = c;
                        }
                        // The junction's dia bit for the current slot chooses a when it is set and
                        // b when it is not.
                        next = 0 != Bunki.isStraight(yx, getDiaTime()) ? a : b;
                    }
                    Train.moveRail(n, next);
                }
            }
            Train.renewMYX();
            // Costs build up in m_la[2] and are taken from the fund in whole units of 300000, with
            // the rest kept. 750000 takes 2 and leaves 150000.
            if (m_la[2] >= 300000L)
            {
                addFund(-(m_la[2] / 300000L));
                m_la[2] = m_la[2] % 300000L;
            }
        }
        while (done < ms && 0 != ia[0]);
        return done;
    }
    public int takeTrain_main(int y, int x, int l, int pt)
    {
        int result = 0;
        int typ = getMapTyp(y, x);
        int level = (typ - 7) % 12;
        // Only building cells (type 7 and up) of category pt count. Types 7-18 are category 0 and
        // types 19-30 are category 1. The level is the type's place within its 12.
        if (typ >= 7 && pt == (typ - 7) / 12)
        {
            // The yield falls as the cell's m_MapPr2 value nears 100 and as l nears 16. It rises
            // with the level and is divided by a random 128-159. A result of 0 or less becomes 0.
            result = (100 - getMapPr2(y, x)) * pow_2(level) * (16 - l) / (RND_get(32) + 128);
            if (result > 0)
            {
                // A cell that gave riders has its m_MapPr2 value raised, so it gives fewer next
                // time.
                addMapPr2(y, x, result / 16 / pow_2(level) + 1);
                setMapPrm(y, x, 64);
            }
            else
            {
                result = 0;
            }
        }
        return result;
    }
    public void createTimeString(ref J_String str, int a, int b)
    {
        // Each field is zero-padded to two digits: 8 and 5 give "08:05".
        str = new J_String(a.ToString("00") + ":" + b.ToString("00"));
    }
    public void createTimeString(ref J_String str, int a, int b, int c)
    {
        str = new J_String(a.ToString("00") + ":" + b.ToString("00") + ":" + c.ToString("00"));
    }
    public void toAsterString(ref J_String str, sbyte[] s)
    {
        // One '*' per byte counted by m_strlen, so the text's length shows without its content.
        str = new J_String(new string('*', m_strlen(s)));
    }
    public void extendRail(int d, int s)
    {
        int vy = getVY(d);
        int vx = getVX(d);
        // k is the number of cells from the start along direction d. A diagonal takes the smaller
        // of the two distances: from (10,10) to (13,15) it is 3.
        int dy = abs(m_swa[4] - m_iFY);
        int dx = abs(m_swa[5] - m_iFX);
        int k = abs(vy) * dy + abs(vx) * dx;
        if (0 != vy && 0 != vx)
        {
            k = dy < dx ? dy : dx;
        }
        int points = 0;
        m_sqwCost = 0;
        // s 0 only prices and draws the route. s 1 also writes it to the map. The walk stops once
        // the cost goes negative.
        for (int i = 0; i <= k && m_sqwCost >= 0; i++)
        {
            int y = m_iFY + vy * i;
            int x = m_iFX + vx * i;
            // Each cell gets bit d toward the next cell (not on the last) and the opposite bit
            // (d+4)&7 back (not on the first). This way the cells link both ways.
            int bits = (i < k ? 1 << d : 0) | (i > 0 ? 1 << (d + 4 & 7) : 0);
            int typ = getMapTyp(y, x);
            int prm = getMapPrm(y, x) & 255;
            // A rail cell that would have more than two directions becomes a junction, so
            // checkAddPoint must accept it. A rail cell that already has one of the bits would
            // overlap, so it fails.
            if (4 == typ && countBitByte(prm | bits) > 2)
            {
                points = points + 1;
                m_sqwCost = -1 == checkAddPoint(prm, bits) ? -1 : m_sqwCost;
            }
            else if (4 == typ)
            {
                m_sqwCost = 0 != (prm & bits) ? -1 : m_sqwCost;
            }
            else if (-1 == typ || 6 == typ)
            {
                m_sqwCost = -1;
            }
            else
            {
                // Free cells cost 1000 each plus their land value. Type 0 land adds nothing.
                m_sqwCost = m_sqwCost + 1000 + (0 != typ ? getLandValue(y, x) : 0);
            }
            if (1 == s && m_sqwCost >= 0 && 4 == typ)
            {
                setMapPrm(y, x, prm | bits);
            }
            else if (1 == s && m_sqwCost >= 0)
            {
                // Land taken over for rail counts toward assets (m_la[3]).
                m_la[3] = m_la[3] + (0 != typ ? getLandValue(y, x) : 0);
                setMapTyp(y, x, 4, bits);
                changeRailPr2(y, x);
            }
        }
        // Junctions must pass the check in addPoint, and a route of zero length is never allowed.
        if (points > 0 && -1 == addPoint(m_iFY, m_iFX, 0) || 0 == k)
        {
            m_sqwCost = -1;
        }
        if (0 == s)
        {
            // The preview is red (0xFF0000) when it cannot be built and yellow (0xFFFF00) when it
            // can. The cost shows unless a yes/no is open.
            putRail2D(getRYfromMYC(m_iFY), getRXfromMXC(m_iFX), getRYfromMYC(m_iFY + vy * k), getRXfromMXC(m_iFX + vx * k), m_sqwCost < 0 ? 16711680 : 16776960);
            if (0 == m_bYesNo)
            {
                putMsg(new J_String(m_sqwCost < 0 ? "Can't build here" : "Cost " + m_sqwCost), 100000);
            }
        }
        else if (m_sqwCost >= 0)
        {
            Rail.add(getRYfromMYC(m_iFY), getRXfromMXC(m_iFX), getRYfromMYC(m_iFY + vy * k), getRXfromMXC(m_iFX + vx * k));
            for (int i = 0; i <= k; i++)
            {
                int y = m_iFY + vy * i;
                int x = m_iFX + vx * i;
                // Cells left with exactly three directions that have no junction yet get one.
                if (3 == countBitByte(getMapPrm(y, x)) && -1 == Bunki.searchIndex(getRYfromMYC(y), getRXfromMXC(x)))
                {
                    addPoint(y, x, 1);
                }
            }
        }
    }
    public void putMap(Graphics g)
    {
        m_tug.setColor(0);
        g.fillRect(0, 0, getWidth(), getHeight());
        if (0 != m_sba[6])
        {
            putMap3D();
        }
        else
        {
            int bs = m_iBlockSize;
            // Only visible cells are drawn, with one extra row and column on each side.
            for (int y = getMYfromSY(0) - 1; y <= getMYfromSY(getHeight()) + 1; y++)
            {
                for (int x = getMXfromSX(0) - 1; x <= getMXfromSX(getWidth()) + 1; x++)
                {
                    if (-1 != getMapTyp(y, x))
                    {
                        m_tug.setColor(getMapColor(getMapTyp(y, x)));
                        g.fillRect(getSXfromMX(x), getPYfromMY(y) - bs, bs, bs);
                    }
                }
            }
            for (int r = 0; r < Rail.size(); r++)
            {
                if (0 != Rail.isValid(r))
                {
                    // Rails are drawn in grey (0xC0C0C0) from end to end in rail coordinates.
                    putRail2D(Rail.m_iFY[r], Rail.m_iFX[r], Rail.m_iTY[r], Rail.m_iTX[r], 12632256);
                }
            }
            for (int n = 0; n < Train.size(); n++)
            {
                if (0 != Train.isArrange(n))
                {
                    m_tug.setColor(Train.m_Clr[n]);
                    // A train is a thick line between its front and back points, in its own
                    // colour.
                    m_tug.drawLineD(getSXfromRX(Train.m_aRX[n * 2]), getPYfromRY(Train.m_aRY[n * 2]), getSXfromRX(Train.m_aRX[n * 2 + 1]), getPYfromRY(Train.m_aRY[n * 2 + 1]), bs / 2 + 3);
                }
            }
        }
    }
    public void putCursor(Graphics g)
    {
        if (0 == m_sba[6])
        {
            if (-1 != m_iFY)
            {
                // With a start corner chosen, the area is outlined and its cost (buy, m_iFT -1) or
                // 95% price (sell) is shown.
                selectRegion(m_iFY, m_iFX, m_swa[4], m_swa[5], m_iFT);
                if (0 == m_bYesNo)
                {
                    putMsg(new J_String((-1 == m_iFT ? "Cost " + m_sqwCost : "Price " + m_sqwCost * 95 / 100)), 100000);
                }
            }
            m_tug.setColor(16776960);
            g.drawRect(getSXfromMX(m_swa[5]), getPYfromMY(m_swa[4]) - m_iBlockSize, m_iBlockSize, m_iBlockSize);
        }
    }
    public void putDT()
    {
        J_String str = null;
        Calendar cal = Calendar.getInstance();
        cal.setTimeInMillis(m_la[0]);
        TUWnd.setString(m_iWndDate, 0, new J_String(cal.get(1) + "/" + cal.get(2).ToString("00") + "/" + cal.get(3).ToString("00")));
        getTimeString(ref str, m_la[0]);
        TUWnd.setString(m_iWndTime, 0, str);
        // The day number comes from whole days in the clock's milliseconds, so it changes at
        // midnight.
        int day = (int)(m_la[0] / 86400000L);
        if (day != m_iBeforeDay && -1 != m_iBeforeDay)
        {
            rollOver(0);
        }
        if (cal.get(2) != m_iBeforeMonth && -1 != m_iBeforeMonth)
        {
            rollOver(1);
            for (int i = 0; i < Station.size(); i++)
            {
                // On a month change each station's riders this month become last month's.
                Station.m_PLM[i] = Station.m_PTM[i];
                Station.m_PTM[i] = 0;
            }
        }
        if (cal.get(1) != m_iBeforeYear && -1 != m_iBeforeYear)
        {
            rollOver(2);
        }
        m_iBeforeDay = day;
        m_iBeforeMonth = cal.get(2);
        m_iBeforeYear = cal.get(1);
        setFund();
    }
    public void rollOver(int p)
    {
        // m_sdwa holds income in 0-2 and costs in 6-8 for day, month and year, with the previous
        // period's values 3 places higher. Rolling a period over copies its current value back and
        // zeroes it.
        m_sdwa[3 + p] = m_sdwa[p];
        m_sdwa[p] = 0;
        m_sdwa[9 + p] = m_sdwa[6 + p];
        m_sdwa[6 + p] = 0;
        long[] income = 0 == p ? Train.m_IncomeD : 1 == p ? Train.m_IncomeM : Train.m_IncomeY;
        for (int n = 0; n < income.Length; n++)
        {
            income[n] = 0;
        }
    }
    public void setFund()
    {
        string[] lines = { "Fund " + string.Format("{0:#,0}", m_la[1]), "Income this month " + string.Format("{0:#,0}", m_sdwa[1]), "Costs this month " + string.Format("{0:#,0}", m_sdwa[7]) };
        // Mode 0 shows no rows, and modes 1-3 show that many of fund, income and costs. Mode 4
        // masks to 0 and so needs its own case, which shows assets in one row.
        int n = m_sba[4] & 3;
        if (4 == m_sba[4])
        {
            n = 1;
            lines[0] = "Assets " + string.Format("{0:#,0}", m_la[1] + m_la[3]);
        }
        TUWnd.setSize(m_iWndFund, n);
        for (int i = 0; i < n; i++)
        {
            TUWnd.setString(m_iWndFund, i, new J_String(lines[i]));
        }
    }
    public void putDiaData(sbyte[] data, int offset)
    {
        J_String str = null;
        int top = TUWnd.m_iaY[m_iWndDia] + getFontSize() + m_iDiaSizeY;
        int left = TUWnd.m_iaX[m_iWndDia] + m_iDiaSizeX * 4;
        for (int i = 0; i < 48; i++)
        {
            // Bars are capped at 5 steps, so stops of 5 and 10 minutes look the same. The chosen
            // slot is drawn yellow.
            int h = data[offset + i] < 5 ? data[offset + i] : 5;
            m_tug.setColor(i == m_iDiaPos ? 16776960 : 4251712);
            m_tug.m_g.fillRect(left + i * m_iDiaSizeX + 1, top + (5 - h) * m_iDiaSizeY, m_iDiaSizeX - 1, h * m_iDiaSizeY);
        }
        m_tug.setColor(16776960);
        m_tug.m_g.drawRect(left + m_iDiaPos * m_iDiaSizeX, top, m_iDiaSizeX, m_iDiaSizeY * 5);
        // Slot 17 is shown as "08:30": the hour is slot/2 and the minutes are 30 on odd slots.
        createTimeString(ref str, m_iDiaPos / 2, m_iDiaPos % 2 * 30);
        TUWnd.setString(m_iWndDiaTime, 0, new J_String(str + "  " + data[offset + m_iDiaPos]));
        TUWnd2.put(m_iWndDiaTime);
    }
    public void putStationState()
    {
        // The state is that of the station owning the platform at the cursor.
        int st = Form.m_station[searchFormIndex()];
        TUWnd.setString(m_iWndStationState, 0, new J_String("Station " + st));
        TUWnd.setString(m_iWndStationState, 1, new J_String("Waiting " + Station.m_PDH[st] + " home, " + Station.m_PDO[st] + " office"));
        TUWnd.setString(m_iWndStationState, 2, new J_String("Riders last month " + Station.m_PLM[st]));
        TUWnd.setString(m_iWndStationState, 3, new J_String("Riders this month " + Station.m_PTM[st]));
    }
    public void putTrainList()
    {
        for (int i = 0; i < 8; i++)
        {
            int no = m_iTrainS + i;
            int n = Train.toIndex(no);
            string text = "No." + no + "  ---";
            if (0 == Train.isNonPurchase(n))
            {
                // A used number shows its type, whether it is placed, and this month's income in
                // units of 300000. Empty numbers show "---".
                text = "No." + no + "  type " + Train.m_Typ[n] + (0 != Train.isArrange(n) ? "  running  " : "  not placed  ") + Train.m_IncomeM[n] / 300000L;
            }
            TUWnd.setString(m_iWndTrainList, i, new J_String(text));
        }
    }
    public void putTrainState()
    {
        int n = Train.toIndex(m_iTrainNo);
        TUWnd.setString(m_iWndTrainState, 0, new J_String("No." + m_iTrainNo + "  type " + Train.m_Typ[n] + "  " + Train.getMaxSP_km(n) + " km/h top"));
        // A negative speed is a stop in progress, so it shows as 0. Otherwise km/h is the speed
        // divided by 640.
        TUWnd.setString(m_iWndTrainState, 1, new J_String("Speed " + (Train.m_SP[n] > 0 ? Train.m_SP[n] / 640 : 0) + " km/h  passengers " + Train.getTakeP(n)));
        TUWnd.setString(m_iWndTrainState, 2, new J_String("Income day " + Train.m_IncomeD[n] / 300000L + "  month " + Train.m_IncomeM[n] / 300000L));
        TUWnd.setString(m_iWndTrainState, 3, new J_String("Income year " + Train.m_IncomeY[n] / 300000L));
    }
    public void putBuyTrain()
    {
        int c = BuyTrainClr[m_iBuyTrain];
        string[] parts = { "R " + getClrR(c), "G " + getClrG(c), "B " + getClrB(c) };
        if (0 != m_iBuyTrainClr)
        {
            // m_iBuyTrainClr 1-3 brackets the R, G or B part being edited. 0 brackets none.
            parts[m_iBuyTrainClr - 1] = "[" + parts[m_iBuyTrainClr - 1] + "]";
        }
        // A type's top speed is (type+8)*50 km/h, so type 2 reaches 500.
        TUWnd.setString(m_iWndBuyTrain, 2, new J_String("type " + m_iBuyTrain + "  " + (m_iBuyTrain + 8) * 50 + " km/h  " + getCostTrain(m_iBuyTrain)));
        TUWnd.setString(m_iWndBuyTrain, 3, new J_String(string.Join(" ", parts)));
        TUWnd.setString(m_iWndBuyTrain, 5, new J_String("\u25a0\u25a0\u25a0\u25a0"));
        // Row 5 shows four squares in the chosen colour as a sample.
        TUWnd.setTextFC(m_iWndBuyTrain, 5, c);
    }
}
