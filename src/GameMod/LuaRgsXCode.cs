/*
 * Reads C-style header text made of #define lines and enum blocks, works out each integer
 * constant, and copies the results into a Lua table. Parse first lexes the whole string into
 * TokenData items and ends them with a None token. It then walks that array with m_TokenPos and
 * hands each define or enum member to Token_InsertValue or Token_AppendValue. Every constant lands
 * in the shared m_kValues map, where later values can refer to it by name, and m_EnumValue carries
 * the next automatic enum value from one member to the next. Register pushes whatever m_kValues
 * holds, so called before Parse it adds nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;
using System;

namespace GameMod {
    public class LuaRgsXCode
    {
        ///token类型
        [Flags]
        private enum TokenType
        {
            None,
            Define,//#define
            Enum,//enum
            Name,
            Digit,
            Eq,
            Add,   //+
            Sub,   //-
            Mul,   //*
            Div,   ///
            Semi,   // ;
            Comma,   // ,
            LCurly,  // {
            RCurly,  // }
            Shl,   // <<
            Shr,   // >>
            Or,    // |
        }

        /// <summary>
        /// One lexed token: mValue is set only for Digit tokens and mName only for Name tokens,
        /// while mTxtLine is the number of line breaks read before the token, counted from 0.
        /// </summary>
        private class TokenData
        {
            public TokenType mType;
            public double mValue;
            public string mName;
            public int mTxtLine;
        }


	    /// <summary>
	    /// Source text being lexed; mTxtPos is the next character to read, mTxtEnd the text length
	    /// and mTxtLine the running line count stamped on each token.
	    /// </summary>
	    string mStrData;

	    int mTxtPos;
	    int mTxtEnd;
	    int mTxtLine;

	    /// <summary>
	    /// Index of the current token in m_TokenData during the second pass; every Token_ helper
	    /// reads it and moves it forward.
	    /// </summary>
	    protected int m_TokenPos;
	    protected int m_TokenEnd;

	    /// <summary>
	    /// Filled by AddToken while lexing, then copied into m_TokenData once the None sentinel has
	    /// been added.
	    /// </summary>
	    private List<TokenData> m_Tokens = new List<TokenData>(4000);
	    /// <summary>
	    /// Every define and enum member is stored here under its exact name, so a name may appear
	    /// only once across all defines and enums, and values can refer to names stored earlier.
	    /// </summary>
	    private Dictionary<string, double> m_kValues = new Dictionary<string, double>(2000);
	    /// <summary>
	    /// Value the next enum member without '=' receives; Parse resets it to 0 at the start of
	    /// each enum.
	    /// </summary>
	    private double m_EnumValue = 0;
	    TokenData[] m_TokenData;

	    #region Lexer
	    /// <summary>
	    /// Steps past spaces, tabs and line breaks, counts a "\r\n" pair as one line, and leaves
	    /// mTxtPos on the first other character.
	    /// </summary>
	    void SkipSpace()
	    {
		    for (; ;)
		    {
			    if ( mTxtPos >= mTxtEnd )
			    {
				    break;
			    }

                switch (mStrData[mTxtPos++])
                {
                case '\r':
                    {
                        if ( mStrData[mTxtPos] == '\n' )
                        {
                            ++mTxtPos;
                        }

                        ++mTxtLine;
                    }
                    break;
                case '\n':
                    {
                        ++mTxtLine;
                    }
                    break;
                case '\t':
                case ' ':
                    {
                    }
                    break;
                default:
                    {
                        --mTxtPos;
                    }
                    return;
                }
		    }
	    }

	    /// <summary>
	    /// Runs after "//": consumes up to and including the next line break, so the comment's line
	    /// is still counted; a '\0' stops it with mTxtPos left on that character.
	    /// </summary>
	    void SkipLine()
	    {
		    for (; ;)
		    {
			    if ( mTxtPos >= mTxtEnd )
			    {
				    break;
			    }

                switch (mStrData[mTxtPos++])
                {
                case '\0':
                    {
                        --mTxtPos;
                    }
                    return;
                case '\r':
                    {
                        if ( mStrData[mTxtPos] == '\n' )
                        {
                            ++mTxtPos;
                        }

                        ++mTxtLine;
                    }
                    return;
                case '\n':
                    {
                        ++mTxtLine;
                    }
                    return;
                }
		    }
	    }

	    void ScanComment()
	    {
		    for (; ;)
		    {
			    if ( mTxtPos >= mTxtEnd )
			    {
				    DbgReport(mTxtLine, "unknown comment format.");
				    break;
			    }

                switch (mStrData[mTxtPos++])
                {
                case '\0':
                    {
                        DbgReport(mTxtLine, "unknown comment format.");
                    }
                    break;
                case '*':
                    {
                        if ( mStrData[mTxtPos] == '/' )
                        {
                            ++mTxtPos;
                            return;
                        }
                    }
                    break;
                case '\r':
                    {
                        if ( mStrData[mTxtPos] == '\n' )
                        {
                            ++mTxtPos;
                        }

                        ++mTxtLine;
                    }
                    break;
                case '\n':
                    {
                        ++mTxtLine;
                    }
                    break;
                }
		    }
	    }
	    #endregion

	    #region Report

	    /// <summary>
	    /// Logs the message and then throws, so every report aborts Parse. fmt goes through
	    /// string.Format only when args are given, so braces in a plain message are kept as
	    /// written.
	    /// </summary>
	    void DbgReport(int line, string fmt, params object[] args)
	    {
		    string sbRet = (args == null || args.Length == 0) ? fmt : (string.Format(fmt, args));

		    FWDebugUtil.LogError(sbRet);

		    throw new Exception(sbRet);
	    }

	    void DbgReportBad(int line)
	    {
		    DbgReport(line, "bad format.");
	    }
	    #endregion

	    #region Scan

	    /// <summary>
	    /// Requires the characters at mTxtPos to match n one by one; a mismatch or the end of the
	    /// text is reported as bad format. Parse uses it to read the "define" after '#'.
	    /// </summary>
	    void ScanText(string n)
	    {
		    int len = n.Length;
		    for (int ix = 0; ix != len; ++ix)
		    {
			    if ( mTxtPos >= mTxtEnd )
			    {
                    DbgReportBad(mTxtLine);
			    }

			    if ( mStrData[mTxtPos] != n[ix] )
			    {
                    DbgReportBad(mTxtLine);
			    }

			    ++mTxtPos;
		    }
	    }

	    #endregion

	    /// <summary>
	    /// Consumes the current token only when it has type v; otherwise the position stays put,
	    /// which makes the token optional.
	    /// </summary>
	    void Token_Skip(TokenType v)
	    {
		    if ( m_TokenData[m_TokenPos].mType == v )
		    {
                m_TokenPos++;
		    }
	    }

	    /// <summary>
	    /// Like Token_Skip, but the token is required, and any other type throws "missing token".
	    /// </summary>
	    void Token_Scan(TokenType v)
	    {
		    if ( m_TokenData[m_TokenPos].mType == v )
		    {
                m_TokenPos++;
			    return;
		    }
		    DbgReport(m_TokenData[m_TokenPos].mTxtLine, "missing token.");
	    }

	    string Token_Text(TokenData td)
	    {
		    return td.mName;
	    }

	    /// <summary>
	    /// The Dictionary indexer throws KeyNotFoundException for a name not stored yet, so a value
	    /// may only name a constant defined earlier in the text.
	    /// </summary>
	    double Token_GetValue(string name)
	    {
		    return m_kValues[name];
	    }

	    /// <summary>
	    /// Reads a value written as a sum of terms: digits, earlier names, and unary +/- terms. For
	    /// example, with A=3, "A - 1 + 0x10" gives 3 - 1 + 16 = 18. Sums may be joined by <<, >> and
	    /// |, which bind as in C: "1 << 2 | 1" gives 5. In enum mode it stops at ',' or '}'. In
	    /// define mode it stops at the first token that is not +, -, <<, >> or |, so "#define X 2 * 3"
	    /// stores 2 and then fails on '*' in Parse.
	    /// </summary>
	    void Token_InsertValue(TokenData name, bool isEnum = true)
	    {
            string sbName = Token_Text(name);
		    // A name already taken by an earlier define or enum member is reported here, which
		    // throws.
		    if ( m_kValues.ContainsKey(sbName) )
		    {
			    DbgReport( name.mTxtLine, "dup name.");
			    return;
		    }
		    
		    // v sums the terms read since the last "<<", ">>" or "|".
		    double v = 0;
		    // The sum v is the right side of the pending shift, whose result is or-ed into bits.
		    double shifted = 0, bits = 0;
		    TokenType shift = TokenType.None;
		    do
		    {
			    double v_sub = 0;
                TokenData t = m_TokenData[m_TokenPos];

			    bool end = false;
			    // A term is a name, a digit, or a single + or - followed by one name or digit, so
			    // "- -1" fails at the second '-'.
			    switch (t.mType)
			    {
			    case TokenType.Name:
                    string termName = Token_Text(t);
				    v_sub = Token_GetValue(termName);
				    break;
			    case TokenType.Add:
                    t = m_TokenData[++m_TokenPos];
				    switch (t.mType)
				    {
				    case TokenType.Name:
                        string plusName = Token_Text(t);
					    v_sub = Token_GetValue(plusName);
					    break;
				    case TokenType.Digit:
					    v_sub = t.mValue;
					    break;
				    default:
					    DbgReport(t.mTxtLine, "bad value token.");
					    end = true;
					    break;
				    }
				    break;
			    case TokenType.Sub:
                    t = m_TokenData[++m_TokenPos];
				    switch (t.mType)
				    {
				    case TokenType.Name:
                        string minusName = Token_Text(t);
					    v_sub = Token_GetValue(minusName);
					    break;
				    case TokenType.Digit:
					    v_sub = t.mValue;
					    break;
				    default:
					    DbgReport(t.mTxtLine, "bad value token.");
					    end = true;
					    break;
				    }
				    // The operand is negated after it is read: with A=3, "-A" adds -3.
				    v_sub = -v_sub;
				    break;
			    case TokenType.Digit:
				    v_sub = t.mValue;
				    break;
			    // Tracing "1 << 2 | 1": at "<<" the sum 1 passes through the empty pending op into
			    // shifted and "<<" becomes pending; at "|" shifted becomes 1 << 2 = 4, which is
			    // or-ed into bits, and the pending op is cleared; the last 1 is or-ed in after the
			    // loop, giving 5.
			    case TokenType.Shl:
			    case TokenType.Shr:
			    case TokenType.Or:
				    shifted = Token_Shift(shift, shifted, v);
				    v = 0;
				    shift = t.mType;
				    if ( shift == TokenType.Or )
				    {
					    // Both sides are cast to long because C# has no bitwise or on double.
					    bits = (long)bits | (long)shifted;
					    shift = TokenType.None;
				    }
				    // The operator is consumed, and continue skips the stop test below, so an
				    // operator is always followed by another term.
				    ++m_TokenPos;
				    continue;
			    default:
				    DbgReport(t.mTxtLine, "bad value token.");
				    end = true;
				    break;
			    }
			    if ( end )
			    {
				    break;
			    }
			    v += v_sub;


                // Moves past the term and looks at the token after it to decide whether the value
                // goes on.
                t = m_TokenData[++m_TokenPos];
			    if ( isEnum )
			    {
                    // In enum mode only ',' or '}' ends the value; any other token goes back
                    // through the switch above.
                    if (t.mType == TokenType.Comma || t.mType == TokenType.RCurly)
				    {
					    break;
				    }
			    }
			    else
			    {
                    // In define mode the first token that is not an operator ends the value and is
                    // left in place for Parse's main loop.
                    if (!(t.mType == TokenType.Add || t.mType == TokenType.Sub || t.mType == TokenType.Shl || t.mType == TokenType.Shr || t.mType == TokenType.Or))
				    {
					    break;
				    }
			    }
			    continue;
		    }while(true);
		    // The last sum passes through any pending shift and is or-ed with bits; with no
		    // operators bits is 0 and the op is None, so "A = 7," keeps 7.
		    v = (long)bits | (long)Token_Shift(shift, shifted, v);

            // Consumes the comma that ends an enum member, so the caller's loop lands on the next
            // name or '}'.
            Token_Skip(TokenType.Comma);
		    m_kValues[sbName] = v;

		    // "B = 5" makes the next member without '=' equal 6.
		    m_EnumValue = v + 1;
	    }

	    /// <summary>
	    /// Shifts left by right as op says; with no shift op the value is right alone.
	    /// </summary>
	    double Token_Shift(TokenType op, double left, double right)
	    {
		    if ( op == TokenType.Shl )
		    {
			    // C# uses only the low six bits of a long shift count, so a count of 64 shifts by
			    // 0.
			    return (long)left << (int)right;
		    }
		    if ( op == TokenType.Shr )
		    {
			    return (long)left >> (int)right;
		    }
		    return right;
	    }

	    /// <summary>
	    /// Gives a member without '=' the running m_EnumValue and then bumps it, so "enum { A, B
	    /// };" stores A=0 and B=1.
	    /// </summary>
	    void Token_AppendValue(TokenData name)
	    {
            string sbName = Token_Text(name);
		    if ( m_kValues.ContainsKey(sbName) )
		    {
			    DbgReport(name.mTxtLine, "dup name.");
			    return;
		    }

		    m_kValues[sbName] = m_EnumValue;

		    m_EnumValue++;

            Token_Skip(TokenType.Comma);
	    }

	    /// <summary>
	    /// pos is the first character of the token and mTxtPos must already be past its last one;
	    /// only Name tokens keep their text.
	    /// </summary>
	    TokenData AddToken(TokenType t, int pos)
	    {
		    TokenData td = new TokenData();
            if (t == TokenType.Name)
            {
                td.mName = mStrData.Substring(pos, mTxtPos - pos);
            }
		    td.mTxtLine = mTxtLine;
		    td.mType = t;

		    m_Tokens.Add(td);
		    return td;
	    }

	    /// <summary>
	    /// For one-character tokens whose character has just been consumed.
	    /// </summary>
	    TokenData AddToken(TokenType t)
	    {
		    return AddToken(t, mTxtPos - 1);
	    }

        /// <summary>
        /// Digits count as name characters so names can contain them; Parse sends a leading digit
        /// to the number readers before this test is reached.
        /// </summary>
        bool IsName(char ch)
	    {
		    if ( 'A' <= ch && ch <= 'Z' )
		    {
			    return true;
		    }
		    if ( 'a' <= ch && ch <= 'z' )
		    {
			    return true;
		    }
		    if ( '0' <= ch && ch <= '9' )
		    {
			    return true;
		    }
		    if ( ch == '_' )
		    {
			    return true;
		    }
		    return false;
	    }

	    void AddName()
	    {
		    // Parse has already consumed the first character, so the name starts one position
		    // back.
		    int pos = mTxtPos - 1;
		    while (mTxtPos < mTxtEnd && IsName(mStrData[mTxtPos] ))
		    {
			    ++mTxtPos;
		    }

            // Only the whole name "enum" is the keyword; "enumValue" is a name.
            if (mTxtPos - pos == 4 &&
                    (mStrData[pos] == 'e' &&
                    (mStrData[pos + 1] == 'n') &&
                    (mStrData[pos + 2] == 'u') &&
                    (mStrData[pos + 3] == 'm')))
            {
                AddToken(TokenType.Enum, pos);
            }
            else
            {
                AddToken(TokenType.Name, pos);
            }
	    }

	    /// <summary>
	    /// Reads decimal digits with long arithmetic, so a literal above int.MaxValue keeps its value.
	    /// A decimal point ends the number, so "1.5" stops at "1".
	    /// </summary>
	    int ParseValue(int sPos, out double v)
	    {
		    long value = 0;
		    int pos = sPos;

		    for(; pos < mTxtEnd; ++pos)
		    {
                char ch = mStrData[pos];
			    if ( '0' <= ch && ch <= '9' )
			    {
				    value = value * 10 + (ch - '0');
			    }
			    else
			    {
				    break;
			    }
		    }

		    // The long result becomes a double, which holds integers exactly only up to 2^53.
		    v = value;
		    return pos;
	    }

	    /// <summary>
	    /// Reads hex digits after "0x", with long arithmetic too, so "0xFFFFFFFF" is 4294967295.
	    /// </summary>
	    int ParseXValue(int sPos, out double v)
	    {
		    long value = 0;
		    int pos = sPos;

		    for(; pos < mTxtEnd; ++pos)
		    {
                char ch = mStrData[pos];
			    if ( '0' <= ch && ch <= '9' )
			    {
					value = value * 16 + (ch - '0');
			    }
			    else if ( 'A' <= ch && ch <= 'F' )
			    {
					value = value * 16 + (ch - 'A' + 10);
			    }
			    else if ( 'a' <= ch && ch <= 'f' )
			    {
					value = value * 16 + (ch - 'a' + 10);
			    }
                else
			    {
				    break;
			    }
		    }

		    v = value;
		    return pos;
	    }

        /// <summary>
        /// Lexes a decimal literal whose first digit Parse has already consumed; the value goes
        /// into the Digit token, and the suffix letters are dropped, so "10u" and "10" give the
        /// same value.
        /// </summary>
        void AddValue()
	    {
		    double value = 0;
		    int pos = mTxtPos - 1;
		    mTxtPos = ParseValue(pos, out value);

		    var t = AddToken(TokenType.Digit, pos);
		    t.mValue = value;

		    // Skips the suffix characters, such as "f", "u" or "UL".
		    while ( mTxtPos < mTxtEnd && (mStrData[mTxtPos] == 'f' || mStrData[mTxtPos] == 'U' || mStrData[mTxtPos] == 'u' || mStrData[mTxtPos] == 'L' || mStrData[mTxtPos] == 'l') )
		    {
			    ++mTxtPos;
		    }
	    }


	    void AddXValue()
	    {
		    double value = 0;
		    int pos = mTxtPos - 1;
		    // pos is the '0', and adding 2 steps past "0x" to the first hex digit.
		    int sPos = pos + 2;
		    mTxtPos = ParseXValue(sPos, out value);

		    var t = AddToken(TokenType.Digit, pos);
		    t.mValue = value;

		    // Skips the integer suffix characters, such as "u" or "UL".
		    while ( mTxtPos < mTxtEnd && (mStrData[mTxtPos] == 'U' || mStrData[mTxtPos] == 'u' || mStrData[mTxtPos] == 'L' || mStrData[mTxtPos] == 'l') )
		    {
			    ++mTxtPos;
		    }
	    }
        /// <summary>
        /// Runs two passes: the first lexes the whole text into tokens, the second evaluates the
        /// defines and enums, and the first error throws out of either pass.
        /// </summary>
        public void Parse(string sbText)
	    {
		    this.mStrData = sbText;
		    mTxtEnd = mStrData.Length;

            while (mTxtPos < mTxtEnd)
            {
                var ch = mStrData[mTxtPos++];
                switch (ch)
                {
                case '/':
                    {
                        switch (mStrData[mTxtPos])
                        {
                        case '/':
                            {
                                ++mTxtPos;
                                SkipLine();
                            }
                            break;
                        case '*':
                            {
                                ++mTxtPos;
                                ScanComment();
                            }
                            break;
                        default:
                            {
                                // A lone '/' becomes a Div token, which no value rule accepts, so
                                // "2 / 3" fails like "2 * 3".
                                AddToken(TokenType.Div);
                            }
                            break;
                        }
                    }
                    break;
                case '\r':
                    {
                        if (mStrData[mTxtPos] == '\n')
                        {
                            ++mTxtPos;
                        }

                        ++mTxtLine;
                    }
                    break;
                case '\n':
                    {
                        ++mTxtLine;
                    }
                    break;
                case '\t':
                case ' ':
                    {
                    }
                    break;
                case '=':
                    {
                        AddToken(TokenType.Eq);
                    }
                    break;
                case '+':
                    {
                        AddToken(TokenType.Add);
                    }
                    break;
                case '-':
                    {
                        AddToken(TokenType.Sub);
                    }
                    break;
                case '*':
                    {
                        AddToken(TokenType.Mul);
                    }
                    break;
                case '<':
                case '>':
                    {
                        // Only a doubled '<' or '>' is an operator (a shift); a single one is dropped.
                        if (mTxtPos < mTxtEnd && mStrData[mTxtPos] == ch)
                        {
                            ++mTxtPos;
                            AddToken(ch == '<' ? TokenType.Shl : TokenType.Shr);
                        }
                    }
                    break;
                case '|':
                    {
                        AddToken(TokenType.Or);
                    }
                    break;
                case ';':
                    {
                        AddToken(TokenType.Semi);
                    }
                    break;
                case ',':
                    {
                        AddToken(TokenType.Comma);
                    }
                    break;
                case '{':
                    {
                        AddToken(TokenType.LCurly);
                    }
                    break;
                case '}':
                    {
                        AddToken(TokenType.RCurly);
                    }
                    break;
                case '#':
                    {
                        // '#' must be followed directly by "define"; any other directive is
                        // reported as bad format.
                        ScanText("define");
                        AddToken(TokenType.Define);
                    }
                    break;
                case '0':
                    {
                        // Only a lowercase 'x' starts hex; "0X1F" lexes as 0 followed by the name
                        // "X1F".
                        if (mTxtPos < mTxtEnd && mStrData[mTxtPos] == 'x')
                        {
                            AddXValue();
                        }
                        else
                        {
                            AddValue();
                        }
                    }
                    break;
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    {
                        AddValue();
                    }
                    break;
                default:
                    {
                        // A character that is neither a name character nor one of the cases above,
                        // such as '(' or '.', is dropped without a token.
                        if (IsName(ch))
                        {
                            AddName();
                        }
                    }
                    break;
                }
            }

            // The None sentinel marks the end, so the second pass has a token to stop on and never
            // reads past the array.
            AddToken(TokenType.None);

            m_TokenPos = 0;
            m_TokenEnd = m_Tokens.Count;
            m_TokenData = m_Tokens.ToArray();

            bool done = false;
		    do
		    {
                TokenData tb = m_TokenData[m_TokenPos];
			    switch (tb.mType)
			    {
			    case TokenType.Define:
				    {
                        // tb becomes the name token, and Token_Scan checks its type and moves on
                        // to the first token of the value; "#define X 1;" then fails on the ';' in
                        // the default case below.
                        tb = m_TokenData[++m_TokenPos];
					    Token_Scan(TokenType.Name);
					    Token_InsertValue(tb, false);
				    }
				    break;
			    case TokenType.Enum:
				    {
					    ++m_TokenPos;

                        // An enum's own name is optional and not stored; its members go into
                        // m_kValues under their bare names.
                        Token_Skip(TokenType.Name);
					    Token_Scan(TokenType.LCurly);

					    m_EnumValue = 0;
                        bool enumEnd = false;
					    while (!enumEnd)
					    {
                            tb = m_TokenData[m_TokenPos];
						    switch(tb.mType)
						    {
						    // After a member name comes '=', ',' or '}'; for "enum E { A, B = 5, C
						    // };" this stores A=0, then B=5, then C=6.
						    case TokenType.Name:
							    {
								    var next = m_TokenData[++m_TokenPos];
								    switch (next.mType)
								    {
								    case TokenType.Eq:
									    {
										    ++m_TokenPos;
										    Token_InsertValue(tb);
									    }
									    break;
								    case TokenType.Comma:
									    {
										    ++m_TokenPos;
										    Token_AppendValue(tb);
									    }
									    break;
								    case TokenType.RCurly:
									    {
										    // A last member without a trailing comma; the position
										    // stays on '}' so the RCurly case below ends the enum.
										    Token_AppendValue(tb);
									    }
									    break;
								    default:
									    {
										    DbgReport(tb.mTxtLine, "bad enum");
									    }
									    break;
								    }
							    }
							    break;
						    case TokenType.RCurly:
							    {
								    ++m_TokenPos;
								    // An enum must close with "};".
								    Token_Scan(TokenType.Semi);
								    enumEnd = true;
							    }
							    break;
						    default:
							    {
								    DbgReport(tb.mTxtLine, "bad enum value name.");

							    }
							    break;
						    }
					    }
				    }
				    break;
			    case TokenType.None:
				    {
					    done = true;
				    }
				    break;
			    default:
				    {
					    // Any other token at top level is reported, such as a stray ';' or a name
					    // left after a define.
					    DbgReport(tb.mTxtLine, "bad token.");

				    }
				    break;
			    }

		    }while(!done);
	    }

	    /// <summary>
	    /// Copies every stored name and value into the Lua table tb, with a string key and a number
	    /// value.
	    /// </summary>
	    public void Register(LuaRgsTableX tb)
	    {
            using (LuaToAddonMgr.GuardStack stackGuard = LuaToAddonMgr.MakeGuard())
		    {
                IntPtr l = LuaToAddonMgr.m_L;
			    tb.Push();
			    foreach (var kv in m_kValues)
			    {
                    LuaDLL.lua_pushstring(l, kv.Key);
                    LuaDLL.lua_pushnumber(l, kv.Value);
                    // lua_rawset assigns table[key] = value without metamethods and pops both, so
                    // the table sits at -3 again for the next pair.
                    LuaDLL.lua_rawset(l, -3);
			    }
		    }
	    }
    }
}
