/*
 * Wraps an Oracle command for Reporting Services so that it can report its parameters and run with
 * multi-value parameters expanded. GetParameters finds the parameters, either from the query text
 * or derived from a stored procedure. For procedures it also records the cursor parameters in a
 * list that ExecuteReader later binds, so GetParameters must run first for those cursors to be
 * bound. ExecuteReader saves the command, rewrites each multi-value parameter, executes, then
 * restores the saved text and parameters. The two helper types wrap a single parameter and collect
 * the wrapped parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Security.Permissions;
using System.Text;
using Microsoft.ReportingServices.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;
using Microsoft.ReportingServices.Diagnostics;
using System.Text.RegularExpressions;

namespace Devart.Data.Oracle.ReportingServices
{
  public class OracleCommandWrapperExtension : CommandWrapperExtension, IDbCommandAnalysis
  {
      /// <summary>
      /// Holds the cursor parameters found by the last GetParameters call on a stored procedure.
      /// ExecuteReader adds them to the command, and their count also decides whether the command
      /// is restored.
      /// </summary>
      private List<OracleParameter> cursorParameters;
      internal OracleCommandWrapperExtension(System.Data.IDbCommand command) :
            base(command)
      {
          this.cursorParameters = new List<OracleParameter>();
      }

      protected override bool RewriteMultiValueParameters(int sysParameterCount, Microsoft.ReportingServices.DataExtensions.CommandWrapper.ServerType serverType)
      {
          // When the count is zero or negative, nothing is rewritten and the command is left
          // untouched.
          if (0 >= sysParameterCount)
          {
              return false;
          }

          bool expanded = false;
          System.Data.IDbCommand command = this.UnderlyingCommand;

          // When the command is a stored procedure don't try to replace the parameter tokens with the generated parameter
          // string in the command text string.
          // Running this code for stored procedures could alter the command in an undesirable way.
          StringBuilder commandText = null;
          // IgnoreCase lets ":P" in the text match a parameter named "p". ExplicitCapture keeps
          // the named group as the only capture.
          System.Text.RegularExpressions.RegexOptions regexOptions =
              System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline;

          // Regex.Escape makes these symbols literal inside the character class built below.
          string escapedSymbols = System.Text.RegularExpressions.Regex.Escape(@"-+()#,:&*/\^<=>");
          // The name must be bounded by whitespace, one of these symbols or the start or end of the
          // text on both sides, so ":p" does not match inside ":p2". The bounds are lookarounds, so
          // a delimiter between two occurrences serves both.
          string regexDelimiterMatch = @"[" + escapedSymbols + @"\s]";

          // For a stored procedure, the expanded list becomes the parameter's value. For query
          // text, it is spliced into the text in place of each ":name".
          bool useParameterName = System.Data.CommandType.StoredProcedure == command.CommandType;
          if (false == useParameterName)
          {
              commandText = new StringBuilder(command.CommandText);
          }

          foreach (ParameterWrapper parm in m_parameterCollection)
          {
              // Only parameters wrapped as AnalysisParameterWrapper that carry a Values list are
              // expanded. All others pass through unchanged.
              AnalysisParameterWrapper multiValueParm = parm as AnalysisParameterWrapper;
              if (null != multiValueParm && null != multiValueParm.Values)
              {
                  expanded = true;
                  string multiValueParmToken = CommandWrapper.GenerateStringFromMultiValue(multiValueParm, useParameterName, serverType);

                  if (useParameterName)
                  {
                      parm.Value = multiValueParmToken;
                  }
                  else
                  {
                      // find the parameter text and replace it with the generated parameterString with regular 
                      // expression expanded with parameter delimiters
                      string escapedParmRegEx = @"(?<ParameterName>" +
                          System.Text.RegularExpressions.Regex.Escape(":" + multiValueParm.ParameterName) + ")";

                      // For parameter "p" in "a in (:p) and b in (:p2)", only the first ":p"
                      // matches, because in ":p2" the "2" is not a delimiter.
                      System.Text.RegularExpressions.MatchCollection matches =
                          new Regex("(?<=^|" + regexDelimiterMatch + ")" + escapedParmRegEx + "(?=$|" + regexDelimiterMatch + ")", regexOptions).Matches(commandText.ToString());

                      if (matches.Count > 0)
                      {
                          // Matches are replaced from last to first. Each replacement changes the
                          // text length after its own position, so the indexes of earlier matches
                          // stay valid.
                          for (int i = matches.Count - 1; i >= 0; i--)
                          {
                              string text = matches[i].Result("${ParameterName}");
                              // The delimiters are not part of the match, so the name begins at Index.
                              commandText.Remove(matches[i].Index, text.Length);
                              commandText.Insert(matches[i].Index, multiValueParmToken);
                          }
                      }

                      // The values now sit inline in the text, so the bound parameter is taken off
                      // the command.
                      command.Parameters.Remove(multiValueParm.UnderlyingParameter);
                  }
              }
          }

          if (false == useParameterName)
          {
              command.CommandText = commandText.ToString();
          }

          return expanded;
      }

      #region IDbCommandAnalysis Members

      public override IDataReader ExecuteReader(CommandBehavior behavior)
      {
          // The cast assumes the wrapped command is a Devart OracleCommand, as created by
          // OracleConnectionWrapper.CreateCommand.
          OracleCommand cmd = (OracleCommand)base.UnderlyingCommand;

          string commandText;
          ArrayList originalParameters;
          int sysParameterCount;

          bool parmsSwapped = false;
          this.SaveCommandObject(out originalParameters, out sysParameterCount, out commandText);

          IDataReader result;
          try
          {
              // The command is rewritten only for this execution; the finally block restores the
              // saved text and parameters when anything was expanded or bound.
              parmsSwapped = this.RewriteMultiValueParameters(sysParameterCount, Microsoft.ReportingServices.DataExtensions.CommandWrapper.ServerType.Oracle);

              // Cursor parameters are bound only when both the wrapper and the underlying command
              // are stored procedures.
              if ((this.CommandType == CommandType.StoredProcedure) && (cmd.CommandType == System.Data.CommandType.StoredProcedure))
              {
                  foreach (OracleParameter p in cursorParameters)
                  {
                      cmd.Parameters.Add(p);
                  }
              }

              // The reader is wrapped for Reporting Services, and the behavior is converted to its
              // System.Data form.
              result = new Microsoft.ReportingServices.DataExtensions.DataReaderWrapper(
                  cmd.ExecuteReader(base.ConvertCommandBehavior(behavior)));
          }
          finally
          {
              // When nothing was expanded and no cursor parameter was bound the command was not
              // changed, so there is nothing to restore.
              if (parmsSwapped || this.cursorParameters.Count > 0)
              {
                  this.RestoreCommandObject(originalParameters, sysParameterCount, commandText);
              }
          }

          return result;
      }

      public IDataParameterCollection GetParameters()
      {
          // Clearing first keeps repeated calls from piling up the same cursor parameters.
          this.cursorParameters.Clear();
          IDataParameterCollection result = new AnalysisParameterCollection();
          OracleCommand cmd = (OracleCommand)base.UnderlyingCommand;

          if (this.CommandType == CommandType.Text)
          {
              // Toggling ParameterCheck is the step just before the loop reads cmd.Parameters, and
              // the loop wraps whatever that collection then holds.
              cmd.ParameterCheck = true;
              cmd.ParameterCheck = false;

              //Now walk through all the parameters and add them into the result.
              foreach (OracleParameter p in cmd.Parameters)
              {
                  Microsoft.ReportingServices.DataExtensions.ParameterWrapper parameterWrapper = new AnalysisParameterWrapper(p);
                  parameterWrapper.ParameterName = p.ParameterName;

                  result.Add(parameterWrapper);
              }

              // The found parameters are taken off the command again, but the returned wrappers
              // still reference them.
              cmd.Parameters.Clear();
          }
          else if (this.CommandType == CommandType.StoredProcedure)
          {
              foreach (OracleParameter p in GetStoredProcedureParameters())
              {
                  Microsoft.ReportingServices.DataExtensions.ParameterWrapper parameterWrapper = new AnalysisParameterWrapper(p);

                  result.Add(parameterWrapper);
              }
          }

          return result;
      }

      #endregion

      /// <summary>
      /// Derives the procedure's parameters from the database while keeping the parameters already
      /// set on the command. It returns the input and input-output parameters and stores the cursor
      /// parameters in cursorParameters.
      /// </summary>
      private ArrayList GetStoredProcedureParameters()
      {
          OracleCommand command = (OracleCommand)base.UnderlyingCommand;
          if (command.CommandType != System.Data.CommandType.StoredProcedure)
          {
              return null;
          }

          ArrayList result = new ArrayList();
          // The command's current parameters are saved because DeriveParameters replaces the
          // collection's contents.
          ArrayList originalParameters = new ArrayList(command.Parameters.Count);
          //Save parameters passed to the command.
          foreach (OracleParameter parm in command.Parameters)
          {
              originalParameters.Add(parm);
          }
          command.Parameters.Clear();
          string procedureName = command.CommandText;
          // A name wrapped in double quotes has them stripped for the derivation: "\"MY_PROC\""
          // becomes "MY_PROC". The original text is put back afterwards.
          if (procedureName.Length >= 2 && procedureName[0] == '"' && procedureName[procedureName.Length - 1] == '"')
          {
              command.CommandText = procedureName.Substring(1, procedureName.Length - 2);
          }
          OracleCommandBuilder.DeriveParameters(command);
          if (command.CommandText != procedureName)
              command.CommandText = procedureName;

          foreach (OracleParameter parm in command.Parameters)
          {
              if (parm.OracleDbType == OracleDbType.Cursor)
              {
                  // An input-output cursor is switched to output, so it is bound as a result
                  // cursor.
                  if (parm.Direction == System.Data.ParameterDirection.InputOutput)
                  {
                      parm.Direction = System.Data.ParameterDirection.Output;
                  }
                  cursorParameters.Add(parm);
              }
              else if ((parm.Direction == System.Data.ParameterDirection.Input) ||
                (parm.Direction == System.Data.ParameterDirection.InputOutput))
              {
                  result.Add(parm);
              }
          }

          // keep the "default values" of the parameters since
          // deriving parameters overrides the values specified in the dataset
          command.Parameters.Clear();
          foreach (OracleParameter parm in originalParameters)
          {
              command.Parameters.Add(parm);
          }

          return result;
      }

      #region IDbCommandAnalysis members
      /// <summary>
      /// Wrapping the new parameter lets RewriteMultiValueParameters recognise it and later remove
      /// the underlying parameter from the command.
      /// </summary>
      public override IDataParameter CreateParameter()
      {
          return new AnalysisParameterWrapper(base.UnderlyingCommand.CreateParameter());
      }
      #endregion    
  }

  public sealed class AnalysisParameterWrapper : ParameterMultiValueWrapper
  {
      internal AnalysisParameterWrapper(System.Data.IDataParameter param) : base(param) { }

      /// <summary>
      /// Gives the unwrapped parameter, which is what must be removed from the underlying command's
      /// collection.
      /// </summary>
      public System.Data.IDataParameter UnderlyingParameter
      {
          get
          {
              return (System.Data.IDataParameter)this.UnderlyingObject;
          }
      }
  }

  internal class AnalysisParameterCollection : List<IDataParameter>, IDataParameterCollection
  {
      public AnalysisParameterCollection()
          : base()
      {
      }

      #region IDataParameterCollection Members

      /// <summary>
      /// Returns the count after adding, so the first parameter added returns 1.
      /// </summary>
      public new int Add(IDataParameter parameter)
      {
          base.Add(parameter);
          return this.Count;
      }

      #endregion
  }
}
