/*
 * Supplies the Portuguese message texts the application reports for errors and outcomes. Fixed
 * messages are public static string fields. The static methods build messages from caller values
 * such as identifiers, entity names and preformatted times, using concatenation, String.Format or
 * a StringBuilder. The class only produces strings and does not derive from Exception. The
 * builders that insert an item or entity name throw ArgumentNullException when that name is null
 * or whitespace; all other inputs are inserted as given, and null ones show as empty text.
 */
using System;
using System.Text;

namespace Melrovio.DallaTra.Util
{
    public class MessageException
    {
        public static string FailRecalculateLoss = "Houve um erro ao recalcular as perdas!";

        public static string NotImplemented = "Funcionalidade ainda não foi implementada!";

        public static string ExcelFileReading = "Não foi possível ler o arquivo. Por favor, Contate o adm do sistema.";
        
        public static string DefaultHttpErrorResponse = "Houve um erro ao processar a requisição!";

        public static string DefaultHttpSuccessResponse = "Requisição realizada com sucesso!";

        public static string OnlyXLSXExtensionAllowed = "Apenas extensões .xlsx são permitidas!";

        /// <summary>
        /// Tells the uploader that some rows were skipped because their reason, LTH reduction or
        /// time fields were empty or zero.
        /// </summary>
        public static string SuccessUploadWithExceptions = "Upload realizado, porém alguns registros não foram inseridos. Verifique na planilha quais registros estão com os campos motivo/redução LTH/tempo vazios ou zerados";

        #region Cause

        /// <summary>
        /// {0} receives the variable name and {1} the value's formatted text. A null value leaves
        /// that slot empty.
        /// </summary>
        public static string InvalidDate(string variableName, object value)
        {
            return String.Format("A data {0} - {1} é inválida!", variableName, value);
        }

        #endregion Cause

        #region Stop

        public static string StopIsAutomatic(string id)
        {
            // Concatenation turns a null id into empty text, giving "Perda  é automática." with
            // two spaces.
            return "Perda " + id + " é automática.";
        }

        /// <summary>
        /// id defaults to null, so a call with no argument yields the message with an empty gap
        /// where the id would be.
        /// </summary>
        public static string StopWithoutEndTime(string id = null)
        {
            return "Perda " + id + " sem final.";
        }

        #endregion Stop

        #region Generic

        /// <summary>
        /// Example: NotFound(7, "equipamento", "área", 3) builds "Equipamento 7 " and then the
        /// father clause, giving "Equipamento 7 não foi encontrado no área 3."
        /// </summary>
        public static string NotFound(object childIdentifier, object child = null, object father = null, object fatherIdentifier = null)
        {
            var messageExceptionNotFound = new StringBuilder();

            // Without a child name, the identifier alone opens the message, e.g. "7 não
            // encontrado."
            if (child == null)
            {
                messageExceptionNotFound.Append(String.Format("{0} ", childIdentifier));
            }
            else
            {
                var childName = child.ToString();
                // Upper-cases only the first character and keeps the rest, e.g. "equipamento"
                // becomes "Equipamento"; an empty ToString result is left empty.
                childName = string.IsNullOrEmpty(childName) ? childName : childName.Substring(0, 1).ToUpper() + childName.Substring(1);
                messageExceptionNotFound.Append(String.Format("{0} {1} ", childName, childIdentifier));
            }

            // Only father selects this clause. A null fatherIdentifier still yields it, with an
            // empty slot before the period.
            if (father != null)
            {
                messageExceptionNotFound.Append("não foi encontrado no");
                messageExceptionNotFound.Append(String.Format(" {0} {1}.", father, fatherIdentifier));
            }
            else
            {
                messageExceptionNotFound.Append("não encontrado.");
            }
            return messageExceptionNotFound.ToString();
        }

        #endregion Generic

        #region Split / Add / Unify

        public static string StopsTemplateIsPlanned()
        {
            return "Não é possível unificar demoras do tipo planejada.";
        }

        public static string StopsTemplateNotEquals()
        {
            return "Os tipos de demoras devem ser iguais.";
        }

        public static string StopsAreaNotEquals()
        {
            return "As áreas das paradas devem ser iguais.";
        }

        /// <summary>
        /// The start and end times arrive as finished display text and are concatenated unchanged.
        /// No time comparison is made here.
        /// </summary>
        public static string NewStartTimeStopIsGreaterThanEndTimeSplitStop(string startTimeView, string endTimeView)
        {
            return "O inicio " + startTimeView + " da nova Perda é maior que o fim " + endTimeView + " da Perda a ser dividida.";
        }

        public static string NewStartTimeStopIsLessThanStartTimeSplitStopException(string newStartTimeView, string oldStartTimeView)
        {
            return " " + newStartTimeView + " da nova Perda é menor que o fim " + oldStartTimeView + " da Perda a ser dividida.";
        }

        public static string NewStartTimeIsLessThanStartTimeSplit(string newStartTimeView, string oldStartTimeView)
        {
            return "v " + newStartTimeView + " da nova ocorrência é menor que o fim " + oldStartTimeView + " da ocorrência a ser dividida.";
        }

        public static string NewStartTimeIsGreaterThanEndTimeSplit(string startTimeView, string endTimeView)
        {
            return "O inicio " + startTimeView + " da nova ocorrência é maior que o fim " + endTimeView + " da ocorrência a ser dividida.";
        }

        public static string ExistingEventInPeriod()
        {
            return "Perda(s) ou evento(s) existe(m) no periodo informado.";
        }

        public static string StartTimeIsGreaterThanEndTime()
        {
            return "Fim não pode ser inferior ao Início.";
        }

        #endregion Split / Add / Unify

        /// <summary>
        /// Only item is checked: a blank item throws ArgumentNullException with no parameter name,
        /// while a null plantName just leaves the end of the message empty.
        /// </summary>
        public static string ItemNotSamePlantForPortal(string item, string plantName)
        {
            if (String.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentNullException();
            }

            return item + " não pertence a planta " + plantName;
        }

        #region Security

        /// <summary>
        /// The action is inserted before "perda", e.g. "editar" gives "O usuário não possui
        /// autorização para editar perda."; the parameterless overload gives a general permission
        /// message.
        /// </summary>
        public static string UnauthorizedException(string action)
        {
            return "O usuário não possui autorização para " + action + " perda.";
        }

        public static string UnauthorizedException()
        {
            return "O usuário não possui permissão para executar essa ação.";
        }

        #endregion Security

        #region Exists

        /// <summary>
        /// The check on item runs before any text is built. A null id is not checked and shows as
        /// empty text at the end.
        /// </summary>
        public static string ExistingEntityById(string id, string item)
        {
            if (String.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentNullException();
            }

            return "Já existe uma " + item + " com este código " + id;
        }

        public static string ExistingEntityByFeatures(string key, string item)
        {
            if (String.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentNullException();
            }

            return "Já existe uma " + item + " com estas características. " + key;
        }

        public static string ExistingEntityByName(string name, string item)
        {
            if (String.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentNullException();
            }

            // The name is wrapped in double quotes, e.g. name "Forno" and item "área" give: Já
            // existe um(a) área com este nome "Forno"!
            return "Já existe um(a) " + item + " com este nome \"" + name + "\"!";
        }

        public static string ExistingEntityByNameAndTypeEquip(string name, string item)
        {
            if (String.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentNullException();
            }

            return "Já existe um(a) " + item + " com este nome \"" + name + "\" e com este tipo de equipamento!";
        }

        #endregion Exists

        public static string IntervalStopsGreaterThanMaximumTimeInterval(string timeMax)
        {
            // timeMax is inserted as given, with no unit added.
            return "O intervalo de duração entre os eventos é superior a " + timeMax + ".";
        }

        public static string InvalidFormat(string dateFieldName)
        {
            return "Campo " + dateFieldName + " possui formato inválido.";
        }

        public static string EndTimeGreaterThanCurrentDate()
        {
            return "Fim não pode ser superior que a data atual.";
        }

        public static string NumberUnselectedMinimumOccurrences()
        {
            return "Quantidade de eventos minimo não selecionado.";
        }

        public static string NoCopiedEvent()
        {
            return "Não possui um evento copiado";
        }

        public static string EventOpenedCantBePointed()
        {
            return "O evento ainda não foi finalizado. Operação cancelda!";
        }

        public static string SequentialIdIsNullEventSplit()
        {
            return "O event frame não possui ID Sequencial ou o mesmo é inválido. Operação cancelada!";
        }

        public static string WrongFileName(string fileName, string expectedFileName)
        {
            // Puts the expected prefix first and the received file name last. This only builds the
            // text; no name comparison happens here.
            return "Arquivo incorreto. A planilha a ser enviada deve começar com " + expectedFileName + ". Nome da planilha enviada: " + fileName;
        }


    }
}
