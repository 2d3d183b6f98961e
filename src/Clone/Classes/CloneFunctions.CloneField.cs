/*
 * Copies a stored field into a new one, for each field type, and writes the type's config and
 * value rows against the new id. It recurses into the children of type 0 and type 8 fields before
 * the parent is created, so every child already has a new id when the parent's rows are written. A
 * shared references dictionary carries the source-to-new id mappings across the whole recursion. A
 * typeZeroSolved dictionary records which type 0 row positions are already written. On any failure
 * the database work is rolled back and the exception is rethrown.
 */
using DataAccess.Clone.Model;
using DataAccess.Fields.Model;


namespace DataAccess.Clone.Classes;

public partial class CloneFunctions : ICloneFunctions{

    /// <summary>
    /// Copies one field and, for type 0 and 8, its children first. references maps source id to new
    /// id and is shared across the whole recursion, so a child already copied is never copied
    /// again. typeZeroSolved maps a new type 0 field id to the indexes of the value rows already
    /// written.
    /// </summary>
    public async Task CloneField(int fieldId, Dictionary<int,int> references, Dictionary<int, List<int>> typeZeroSolved, CloneOptions? options){ // options ist optional (kann auch null sein)
        try{
            // An id of 0 is an operator-only formula row: it is recorded as mapping to 0 and
            // nothing else is created for it. Callers check references first, so it is added once.
            if(fieldId == 0){
                references.Add(fieldId, 0);
                return;
            }
            // Loaded as dynamic so that type-specific members such as Childs, TypeZeroConfig or
            // Values resolve at runtime from whichever model comes back.
            dynamic? field = await _fieldFunctions.GetFieldWithDetails(fieldId);
            if(field.Id_tbl_fieldTypes is 0 or 8){
                foreach(dynamic cloned in field.Childs){
                    // Type 0 children wrap their field in a Field property, while type 8 children
                    // are fields themselves; reflection on the property name picks the right id.
                    // Children already in references are skipped.
                    if(!references.ContainsKey(cloned.GetType().GetProperty("Field") != null ? cloned.Field.Id : cloned.Id)){
                        // The same references and typeZeroSolved instances are passed on, so
                        // mappings made deeper in the recursion are visible here once the call
                        // returns.
                        await ProcessCloneField(cloned.GetType().GetProperty("Field") != null ? cloned.Field.Id : cloned.Id, references, typeZeroSolved, options);
                    }
                }
            }
            // Replacements run only when options is non-null and has a Replacements list;
            // otherwise the name and description are copied unchanged.
            if(options?.Replacements != null){
                field.Name = options.SearchAndReplace(field.Name);
                field.Description = options.SearchAndReplace(field.Description);
            }

            // A clash with an existing name is resolved by appending the default copy suffix. This
            // is checked after the replacements, so the final name is the one tested.
            if(await _fieldFunctions.CheckIfFieldNameExist(field.Name)){
                field.Name = _namingConventionService.AddDefaultCopiedSuffix(field.Name);
            }

            // Dictionary.Add throws on a duplicate key, so the basic field is created and mapped
            // only if this source id has no new id yet.
            if(!references.ContainsKey(field.Id)){
                references.Add(field.Id, await _fieldFunctions.CreateBasicField(field.Name, field.Id_tbl_fieldTypes, field.Description, field.CustomRow, field.PreviousValue));
            }

            // Every branch writes against the new id from references. Type 9, and any type not
            // listed, gets only the basic field.
            switch(field.Id_tbl_fieldTypes){
                case 0:
                    FieldTypeZeroModel convertedFieldZero = (FieldTypeZeroModel)field;
                    // A source type 0 field without config cannot be copied, so the transaction is
                    // rolled back before throwing.
                    if(convertedFieldZero.TypeZeroConfig == null){
                        _db.Rollback();
                        throw new Exception($"Die Konfigurationsinformationen des Feldes {convertedFieldZero.Name} mit der Id {convertedFieldZero.Id} sind leer.");
                    }
                    dynamic typeZero = await _fieldFunctions.GetFieldTypeZeroById(references[field.Id]);
                    // The config is created only when the new field has none yet, so a repeated
                    // call does not add a second one.
                    if(typeZero.TypeZeroConfig == null){
                        await _fieldFunctions.CreateFieldTypeZeroConfig(references[field.Id], convertedFieldZero.TypeZeroConfig.Cumulate);
                    }
                    break;
                case 1:
                    FieldTypeOneModel convertedFieldOne = (FieldTypeOneModel)field;
                    await _fieldFunctions.CreateFieldTypeOneValue(references[field.Id], convertedFieldOne.Value);
                    break;
                case 2:
                    FieldTypeTwoModel convertedFieldTwo = (FieldTypeTwoModel)field;
                    await _fieldFunctions.CreateFieldTypeTwoValue(references[field.Id], convertedFieldTwo.Id_unterkategorien);
                    break;
                case 3:
                    FieldTypeThreeModel convertedFieldThree = (FieldTypeThreeModel)field;
                    await _fieldFunctions.CreateFieldTypeThreeValue(references[field.Id], convertedFieldThree.Id_betriebszweige_hauptkategorien);
                    break;
                case 4:
                    FieldTypeFourModel convertedFieldFour = (FieldTypeFourModel)field;
                    await _fieldFunctions.CreateFieldTypeFourValue(references[field.Id], convertedFieldFour.Id_betriebszweige);
                    break;
                case 5:
                    FieldTypeFiveModel convertedFieldFive = (FieldTypeFiveModel)field;
                    if(references.ContainsKey(field.Id)){
                        dynamic fieldFive = await _fieldFunctions.GetFieldTypeFiveById(references[field.Id]);
                        // Values are copied only into a new type 5 field that has none, which
                        // keeps a repeated call from duplicating them.
                        if(fieldFive.Values.Count == 0){
                            await _fieldFunctions.CreateFieldTypeFiveValues(references[field.Id], convertedFieldFive.Values);
                        }
                    }
                    break;
                case 6:
                    FieldTypeSixModel convertedFieldSix = (FieldTypeSixModel)field;
                    await _fieldFunctions.CreateFieldTypeSixValue(references[field.Id], convertedFieldSix.Id_konten);
                    break;
                case 8:
                    FieldTypeEightModel convertedFieldEight = (FieldTypeEightModel)field;
                    await _fieldFunctions.CreateFieldTypeEightConfig(references[field.Id], convertedFieldEight.DisplaySum);
                    break;
                case 9:
                    break;
            }

            if(field.Id_tbl_fieldTypes == 0){
                FieldTypeZeroModel convertedFieldZero = (FieldTypeZeroModel)field;
                FieldTypeZeroModel cloned = await _fieldFunctions.GetFieldTypeZeroById(references[convertedFieldZero.Id]); // diesen Muss man genauso behandeln wie den von einem Typ 5, da er nach dem Feld erstellt wird
                // Each row keeps its position i. Example: source field 10 maps to 50 and its
                // children 11 and 12 map to 51 and 52. Rows 0 and 1 are written with child ids 51
                // and 52, and typeZeroSolved[50] becomes [0, 1].
                for(int i = 0; i < convertedFieldZero.Childs.Count; i++){
                    if(references.ContainsKey(convertedFieldZero.Childs[i].Field.Id) && references.ContainsKey(convertedFieldZero.Id)){
                        // The loaded source model is changed in place so the row written below
                        // points at the new child id instead of the source one.
                        convertedFieldZero.Childs[i].Field.Id = references[convertedFieldZero.Childs[i].Field.Id];
                        bool noDuplicates = true;
                        // Any existing row on the new field that already names this child id
                        // blocks the write.
                        foreach(TypeZeroChild child in cloned.Childs){
                            if(child.Field.Id == convertedFieldZero.Childs[i].Field.Id){
                                noDuplicates = false;
                            }
                        }
                        if(noDuplicates){
                            if(!typeZeroSolved.ContainsKey(references[convertedFieldZero.Id])){
                                typeZeroSolved.Add(references[convertedFieldZero.Id], new List<int>());
                            }
                            // A position listed in typeZeroSolved was written earlier, so it is
                            // not written again.
                            if(!typeZeroSolved[references[convertedFieldZero.Id]].Exists(t => t == i)){
                                await _fieldFunctions.CreateFieldTypeZeroValueRow(references[convertedFieldZero.Id], i, convertedFieldZero.Childs[i]);
                                typeZeroSolved[references[convertedFieldZero.Id]].Add(i);
                            }
                        }
                    }else{
                        _db.Rollback();
                        throw new Exception($"Fehler beim hinterlegen der Daten eines Typ 0 Feldes mit der FeldId {convertedFieldZero.Id}. Die neue vergebene Id des Childs mit der Originalen Id {convertedFieldZero.Childs[i].Field.Id} konnte nicht referenziert werden.");
                    }
                }
            }

            if(field.Id_tbl_fieldTypes == 8){
                FieldTypeEightModel convertedFieldEight = (FieldTypeEightModel)field;
                // Type 8 rows are rewritten to the new child id and written at their position i.
                // Unlike type 0, no duplicate or typeZeroSolved check is made.
                for(int i = 0; i < convertedFieldEight.Childs.Count; i++){
                    if(references.ContainsKey(convertedFieldEight.Childs[i].Id) && references.ContainsKey(convertedFieldEight.Id)){
                        convertedFieldEight.Childs[i].Id = references[convertedFieldEight.Childs[i].Id];
                        await _fieldFunctions.CreateFieldTypeEightValueRow(references[convertedFieldEight.Id], i, convertedFieldEight.Childs[i]);
                    }else{
                        _db.Rollback();
                        throw new Exception($"Fehler beim hinterlegen der Daten eines Typ 0 Feldes mit der FeldId {convertedFieldEight.Id}. Die neue vergebene Id des Childs mit der Originalen Id {convertedFieldEight.Childs[i].Id} konnte nicht referenziert werden.");
                    }
                }
            }
        }catch(Exception e){
            // Every exception, including those thrown above, ends here. It rolls back, logs the
            // exception to the console, and rethrows with throw so the original stack trace is
            // kept for the caller.
            _db.Rollback();
            Console.WriteLine(e);
            throw;
        }
    }
}
