using System;
using System.Collections.Generic;
using System.Linq;

namespace PCSWMM
{
    /// <summary>
    /// A lexical analyzer used by a recursive descent parser for
    /// formula expressions.
    ///
    /// - Tokenize - returns a list of all the tokens that make up the
    ///   input expression.
    ///
    /// (Valid characters in numbers are numerals [0-9] and decimal point;
    ///  valid characters in variables and functions are letters, digits and underscores).
    ///
    ///</summary>
    class FormulaParser : ListNode
    {



//0  no token found (invalid characters in expression)
//1  (
//2  )
//3  +
//4  -
//5  *
//6  /
//7  number (stored in 'number' variable)
//8  variable (stored in 'name' and 'variableIndex' variables)
//9  unary minus
//10 and up: named functions
// 31 ^
// array of named functions supported in expression
        private String[] functionNames = {
  "COS", "SIN", "TAN", "COT", "ABS", "SGN", "SQRT", "LOG", "EXP", "ASIN", "ACOS", "ATAN",
  "ACOT", "SINH", "COSH", "TANH", "COTH", "LOG10","STEP", null
    };

        /// <summary>
        /// Tokens collected for the editor; each holds a start, length, text and a style kind.
        /// </summary>
        private System.Collections.Generic.List<WordToken> tokens;

        private int errorFlag;

        private int parenCount;

        private int previousToken;

        private int currentToken;

        private int length;

        private int position;

        private string expression;

        private string name;

        private int variableIndex;

        private double number;

        private Func<string, int> variableLookup;

        public FormulaParser()
        {
        }

//-------------Externally Referenced Member Functions------------------





	internal System.Collections.Generic.List<WordToken> Tokenize( string text, Func<string, int> lookup)
	{


		    // Reset all scanner state so the same instance can tokenize several expressions in
		    // turn.
		    errorFlag = 0;						// error flag
		    previousToken = 0;				// previous token code
		    currentToken = 0;				// current token code
		    expression = text;					// expression string being parsed
		    length = expression.Length;						// length of expression string
            position = 0;						// current position in expression
            parenCount = 0;				    // left parenthesis count
            

            // Called for every name that is not a function; it returns a negative index for an
            // unknown name.
            variableLookup = lookup;

            // --- create empty list of tokens
            tokens = new System.Collections.Generic.List<WordToken>();

		    // --- tokenize the expression and add each token to the list
            ParseExpression();

            // On a syntax error the list is returned anyway, holding every token read so far.
            return tokens;
	}


	/// <summary>
	/// Position of the scan; after a parse this is one past the last character read.
	/// </summary>
	internal int GetPosition()
	{
		    return(position);
	}






//---------------------- Internal Member Functions ---------------------


	/// <summary>
	/// Determines whether current character in expression string is an arithmetic operator
	///
	/// </summary>
	private int ParseOperator()
	{
		int						token_type;
		// --- check if current character is an arithmetic operator
		switch(expression[position])
		{
		case '^':
			token_type = 31;
			break;

		case '(': 
			token_type = 1;
			break;

		case ')': 
			token_type = 2;
			break;

		case '*': 
			token_type = 5;
			break;

		case '+': 
			token_type = 3;
			break;

		case '-': 
			token_type = 4;
            // A minus directly followed by a digit at the start of the expression or after '('
            // becomes a signed number, e.g. "(-2" gives the number -2 and not a unary minus.
            if (position < length - 1 && char.IsDigit(expression[position + 1]))
			{
				if (currentToken == 0 || currentToken == 1)
				{
					// The minus is still added as its own one-character token so it can be styled
					// before the digits.
					AddOperatorToken();
                    position++;
					number = -ParseNumber();
                    token_type = 7;
				}
			}
			break;

		case '/': 
			token_type = 6;
			break;

		default:
			token_type = 0;
			break;
		}

		// --- add the operator to the list of tokens
		if (token_type > 0 && token_type != 7) AddOperatorToken();
		return(token_type);
	}

	/// <summary>
	/// Adds an arithmetic operator to the list of tokens.
	/// </summary>
	private void AddOperatorToken()
	{

		WordToken           token;

		token = new WordToken(position, 1, expression[position].ToString(), 6);
		tokens.Add(token);
	}

	/// <summary>
	/// Adds a function name token to the list of tokens.
	/// </summary>
	private void AddFunctionToken()
	{

		WordToken           token;

		if (name.Length > 0)
		{
			// Position points at the last character of the name here, hence the + 1: for "SIN"
			// ending at 5 the token starts at 3.
			token = new WordToken(position - name.Length + 1, name.Length, name, 3);
			tokens.Add(token);
		}
	}
    private void AddKnownVariableToken()
    {
        if (name.Length > 0)
        {
            var token = new WordToken(position - name.Length + 1, name.Length, name, 10);
            tokens.Add(token);
        }
    }
    private void AddUnknownVariableToken()
    {
        if (name.Length > 0)
        {
            var token = new WordToken(position - name.Length + 1, name.Length, name, 7);
            tokens.Add(token);
        }
    }
    /// <summary>
    /// Adds a number token to the list of tokens.
    /// </summary>
    /// <param name="text"></param>
    private void AddNumberToken(string text)
	{
		WordToken          token;

		if (text.Length > 0)
		{
			// ParseNumber calls this with position one past the last digit, so there is no + 1:
			// "12.5" ending before 8 starts at 4.
			token = new WordToken(position - text.Length, text.Length, text, 2);
			tokens.Add(token);
		}
	}

	/// <summary>
	/// Parses a number token and adds it to the list of tokens.
	///</summary>
	private double ParseNumber()
	{
		char                            c;
		string                          s;
		int                             err = 0;

        // --- parse whole number part of number
		s = string.Empty;
		while (position < length)
		{
			if (!char.IsDigit(expression[position])) break;
			c = expression[position];
            s += c.ToString();
            position++;
		}

        // --- parse fractional part of number
        if (position < length)
		{
			if (expression[position] == '.')
			{
				s += ".";
                position++;
				while (position < length)
				{
					if (!char.IsDigit(expression[position])) break;
					c = expression[position];
                    s += c.ToString();
                    position++;
				}
			}

            // --- parse exponent part of number
            if (position < length)
			 {
				if (expression[position] == 'e' || expression[position] == 'E')
				{
					s += "E";
                    position++;
					// An exponent with no digits, as in "3e" or "3e+", sets the error flag, so the
					// value is 0.0 while the token text is still added.
					if (position >= length) err = 1;
					else
					{
						if (expression[position] == '-' || expression[position] == '+')
						{
							c = expression[position];
                            s += c.ToString();
                            position++;
						}
    					if (position >= length) err = 1;
                        else
                        {
                            if (!char.IsDigit(expression[position])) err = 1;
                            else do
                            {
                                c = expression[position];
                                s += c.ToString();
                                position++;
                            }
                            while (position < length && char.IsDigit(expression[position]));
                        }
					}
				}
			}
		}

		AddNumberToken(s);
        // Step back onto the last character, because NextToken always advances by one after each
        // token.
        position--;
		if (err > 0) return (0.0);
		return(AppHelpers.ParseDoubleOrZero(s));
	}

	/// <summary>
	/// Finds next token in expression and returns its code.
	///</summary>
	private int NextToken()
	{
		int                   token_type;

		while (position < length)
		{
			// Only the space character is skipped; tabs and other whitespace end up as token code
			// 0.
			if (expression[position] != ' ') break;
			position++;
		}
		// Code 0 also ends the parse, so a character that is not recognised stops tokenizing at
		// that point.
		if (position >= length) return(0);

		// --- try parsing an operator first
		token_type = ParseOperator();

		// --- if not operator then check for function, number or variable
		if (token_type == 0)
		{
			if (VariableBinding.IsLetterOrUnderscore(expression[position]))
			{
				ParseName();

				// --- check if its a named function
				token_type = GetFunctionCode();
				
				// --- check if its a variable
				if (token_type == 0) token_type = GetVariableCode();
			}

			// --- check for a number
			else if (char.IsDigit(expression[position]))
			{
				token_type = 7;
				number = ParseNumber();
			}
		}

        // --- advance to next character in expression
        position++;

        // --- save previous token and add this token
        previousToken = currentToken;
        currentToken = token_type;
        return(token_type);
	}

	/// <summary>
	/// Parses an expression name.
	/// </summary>
	private void ParseName()
	{
		name = string.Empty;
		while (position < length)
		{
			// Names start with a letter or underscore and may go on with digits, e.g. "Q_2".
			if (!VariableBinding.IsLetterOrUnderscore(expression[position]) && !char.IsDigit(expression[position])) break;
			char c = expression[position];
            name += c.ToString();
            position++;
		}
        // Leaves the position on the last name character, matching the single advance in
        // NextToken.
        position--;
    }

	/// <summary>
	/// Checks if the expression name is an intrinsic function
	/// (Case insensitive)
	///</summary>
	private int GetFunctionCode()
	{
		int                   i = 0;

		// Matching ignores case, so the name is upper-cased in place; the variable lookup then
		// gets the upper-cased text.
		name = name.ToUpper();
		// The list ends with a null entry, and the search stops there.
		while (functionNames[i] != null)
		{
			if (functionNames[i] == name) break;
			i++;
		}	
		if (functionNames[i] == null) return(0);

		AddFunctionToken();
		// Function codes are the array index plus 10, so COS is 10 and STEP is 28.
		return(i + 10);
	}

	/// <summary>
	/// Looks up the name as a variable and adds a token for it.
	///</summary>
	private int GetVariableCode()
	{
        variableIndex = variableLookup(name);

        // A known or an unknown variable is tokenized under the same code 8; only the style kind
        // tells them apart.
        if (variableIndex >= 0)
        {
            AddKnownVariableToken();
            return 8;

        }
        else
        {
            AddUnknownVariableToken();
            return 8;
        }
    }

    /// <summary>
    /// Recursive function for parsing the expression into an expression tree.
    ///</summary>
    private ExpressionNode ParseTerm(out int tokenCode)
	{
		int                 token_type;
		ExpressionNode      node1, node2, node3;
		int                 minus = 0;

		// --- find the type of the first token

		tokenCode = NextToken();

		// --- check for leading sign operators
		if ((previousToken == 0 || previousToken == 1))
		{
			if (tokenCode == 4)
			{
				minus = 1;
				tokenCode = NextToken();
			}
			else if (tokenCode == 3)
			{
				tokenCode = NextToken();
			}
		}

		// --- get first operand
		node1 = ParseOperand(ref tokenCode);

		// --- process any remaining operand/operator pairs
		while (tokenCode == 5 || tokenCode == 6 || tokenCode == 31)
		{
			token_type = tokenCode;
			tokenCode = NextToken();
			node2 = ParseOperand(ref tokenCode);
			node3 = NewNode();

			// --- check for error
			if (errorFlag > 0)
			{
				return (null);
			}

			// --- continue down the expression tree to get 3rd node
			else
			{
				node3.Left = node1;
				node3.Right = node2;
				node3.Operator = token_type;
				// Each new operator takes the tree built so far as its left side, which gives the
				// left-to-right grouping.
				node1 = node3;
			}
		}

		// --- next token applies a unary operation to 1st node
		if (minus > 0)
		{
			node3 = NewNode();

			// --- check for error
			if (errorFlag > 0)
			{
				return (null);
			}
			else
			{
				node3.Left = node1;
				node3.Right = null;
				node3.Operator = 9;
				node1 = node3;
			}
		}

		// --- return pointer to root of expression tree
		return(node1);
	}


	/// <summary>
	/// Returns info about a token found at the head of the expression or
	/// within an argument.
	/// </summary>
	private ExpressionNode ParseOperand(ref int tokenCode)
	{

		// --- if next token is '(' parse expression within parentheses
		if (tokenCode == 1)
		{
			// Each '(' raises the count, and a ')' that ends an expression lowers it.
			parenCount++;

		    var node = ParseExpression();
		    tokenCode = NextToken();
		    // Reads the token after ')' so the caller sees the next operator.
		    return (node);
		}

		// --- if token is a number, create a leaf node to store the number

		else if (tokenCode == 7 || tokenCode == 8 || (tokenCode >= 10 && tokenCode <= 30))
		{
            int token_type = tokenCode;

            ExpressionNode value;
			if (tokenCode == 7)
            {
                value = NewNode();
                value.Operator = token_type;
                if (tokenCode == 7)
                {
                    value.Value = number;
                }

				
				if (tokenCode == 8)
                {
                    value.FunctionIndex = variableIndex;
                }
            }
            else if(tokenCode == 8)
            {
                value = NewNode();
                value.Operator = token_type;
                if (tokenCode == 7)
                {
                    value.Value = number;
                }


                if (tokenCode == 8)
                {
                    value.FunctionIndex = variableIndex;
                }
            }
            else
            {
                // A function name must be followed by '(' at once; the call's argument is a single
                // expression in Left.
                int functionCode = tokenCode;
                tokenCode = NextToken();

                if(tokenCode != 1)
                {
                   errorFlag = 1;
                    return null;
                }
                parenCount++;
                value = NewNode();
                value.Left = ParseExpression();
                value.Operator = functionCode;
            }



			// For a function this reads past its closing ')'; for a leaf it reads the next token.
			tokenCode = NextToken();
			return(value);
		}

		// --- otherwise it's an error

		errorFlag = 1;

		return (null);
	}


	/// <summary>
	/// Recursive function to parse an expression.
	///</summary>
	private ExpressionNode ParseExpression()
	{


	    // --- find the type of the first token
        var node1 = ParseTerm(out var token_type);

	    // --- check for a token within expression
		while (token_type != 0)
		{
			// --- check for closing parenthesis of sub-expression
			if (token_type == 2)
			{
				// Ends the sub-expression so the caller can read past the ')'.
				break;
			}

			// --- if there are operators, parse the second operand and combine info
			switch (token_type)
			{
		        case 3:
                case 4:
			        int operator_type = token_type;

			        var node2 = ParseTerm(out token_type);


			        var node3 = NewNode();

			        // --- check for error
			        if (errorFlag > 0)
			        {
				        // On an error the partial tree is returned, not null, so the tokens so far
				        // stay usable.
				        return node1;
			        }
			        // --- continue down the expression tree to get a 3rd node
			        node3.Left = node1;
			        node3.Right = node2;
			        node3.Operator = operator_type;
			        node1 = node3;

			        break;
                default:
                    // Any other token code here, such as a second operand with no operator
                    // between, is an error.
                    errorFlag = 1;
                    return (node1);
            }
		}

		// --- check for mismatched parentheses

		if (token_type == 2)
        {
            parenCount--;
        }
		return (node1);
	}

	/// <summary>
	/// Creates an empty expression tree node.
	/// </summary>
	private ExpressionNode NewNode()
	{
		// FunctionIndex -1 means no variable, the same value the lookup gives for an unknown name.
		return new ExpressionNode
		{
			Operator = 0,
			FunctionIndex = -1,
			Value = 0.0,
			Left = null,
			Right = null
		};
	}

	/// <summary>
	/// Recursive post order traversal to create RPN tokens from expression tree.
	///</summary>
	private void BuildRpnList(ExpressionNode node, ListNode last )
	{

		if (node == null) return;

		BuildRpnList(node.Left, last);
		BuildRpnList(node.Right, last);

        var item = new FormulaParser
        {
            Value = node.Value,
            Kind = node.Operator,
            Index = node.FunctionIndex,
			Next = null,
			Previous = last
		};

        if (last != null)
		{
			last.Next = item;
		}
		last = item;
	}

	/// <summary>
	/// Recursive function to detach all nodes of an expression tree.
	///</summary>
	private void DeleteTree(ExpressionNode node)
	{
        // --- do a post order traversal of tree
        if (node != null)
        {
            // Children go first so every link is cut on the way back up from the leaves.
            DeleteTree(node.Left);
            DeleteTree(node.Right);


            node.Left = null;
            node.Right = null;
        }
    }
    }
}
