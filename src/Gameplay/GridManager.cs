/*
 * Holds the model of the bench, player and enemy grids: which characters stand on each, which
 * elements show an attack or link preview, and which material each element should wear.
 * GridGenerator, fetched in Awake, owns the element arrays and the shared row and column counts,
 * so every lookup here must run after Awake. Selection code calls SetSelectedElement,
 * ActivatePreview and HidePreview, and SetMaterial checks the two preview lists so hover and
 * selection changes do not wipe an active preview. Attack reach is found by stepping a
 * GamePosition forward through GetNextRowGamePosition, crossing onto the opposing grid at the same
 * coordinates when the own grid runs out, and then mapping those positions to elements.
 */
using System.Collections.Generic;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Utility;
using UnityEngine;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// Manages the game grid, containing the model layer implementation. This class controls access to the grid elements and contains all logic relative to it.
    /// </summary>
    [RequireComponent(typeof(GridGenerator))]
    public class GridManager : MonoBehaviour
    {
        /// <summary>
        /// Filled lazily by the Instance getter; this class never assigns it in Awake, so the first
        /// access performs a scene search.
        /// </summary>
        private static GridManager _instance;
        /// <summary>
        /// Returns the cached instance and searches the scene with FindAnyObjectByType only while
        /// the cache is null; if no GridManager exists it stays null and every access searches
        /// again.
        /// </summary>
        public static GridManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<GridManager>();
                }

                return _instance;
            }
            private set => _instance = value;
        }
        
        /// <summary>
        /// One material per GridSelectionType, plus _attackAndLinkEffectMaterial, which SetMaterial
        /// uses only when an element is in both preview lists at once.
        /// </summary>
        [Header("Grid Element Materials")]
        [SerializeField] private Material _defaultMaterial;
        [SerializeField] private Material _highlightedMaterial;
        [SerializeField] private Material _selectedMaterial;
        [SerializeField] private Material _attackAreaMaterial;
        [SerializeField] private Material _linkEffectMaterial;
        [SerializeField] private Material _attackAndLinkEffectMaterial;
        
        private GridGenerator _gridGenerator;
        
        /// <summary>
        /// Elements currently painted by ActivatePreview; SetMaterial reads these lists to keep the
        /// preview colour, and HidePreview repaints and empties them.
        /// </summary>
        private List<GridElement> _elementsWithAttackPatternPreview = new();
        private List<GridElement> _elementsWithLinkEffectPreview = new();
        /// <summary>
        /// The element HidePreview repaints as Selected instead of Unselected; kept in step with
        /// the selection code through SetSelectedElement.
        /// </summary>
        private GridElement _selectedElement;
        
        /// <summary>
        /// HashSets, so mapping a character that is already in a set has no effect.
        /// </summary>
        private HashSet<GameCharacter> _benchCharacters = new();
        private HashSet<GameCharacter> _playerCharacters = new();
        private HashSet<GameCharacter> _enemyCharacters = new();
        
        /// <summary>
        /// Read straight from GridGenerator, so using them before Awake has run throws a
        /// NullReferenceException.
        /// </summary>
        public GridElement[] PlayerBench => _gridGenerator.PlayerBench;
        public GridElement[] PlayerGrid => _gridGenerator.PlayerGrid;
        public GridElement[] EnemyGrid => _gridGenerator.EnemyGrid;
        
        /// <summary>
        /// Every bench slot plus every player grid slot; for example, 8 bench elements and 9 grid
        /// elements allow 17 player characters.
        /// </summary>
        public int MaxPlayerCharacters => PlayerBench.Length + PlayerGrid.Length;
        public int MaxEnemyCharacters => EnemyGrid.Length;
        
        private void Awake()
        {
            _gridGenerator = GetComponent<GridGenerator>();
        }

        /// <param name="gridOwnerType">Grid owner type to query for.</param>
        /// <returns>All characters placed on the grid owner type passed in the parameters.</returns>
        public IEnumerable<GameCharacter> GetCharactersOnGrid(GridOwnerType gridOwnerType) =>
            gridOwnerType switch
            {
                GridOwnerType.Bench => _benchCharacters,
                GridOwnerType.Player => _playerCharacters,
                GridOwnerType.Enemy => _enemyCharacters,
                _ => null
            };
        
        /// <summary>
        /// Updates the character grid mapping in the model layer internal cache.
        /// </summary>
        /// <param name="character">The character to move.</param>
        /// <param name="newGrid">The new grid to assign to the character.</param>
        public void UpdateCharacterGridMapping(GameCharacter character, GridOwnerType newGrid)
        {
            // Moving to Bench or Player also removes the character from the other player-side set,
            // so it is counted once; Enemy only adds and removes from no set.
            switch (newGrid)
            {
                case GridOwnerType.Bench:
                    _playerCharacters.Remove(character);
                    _benchCharacters.Add(character);
                    break;
                case GridOwnerType.Player:
                    _benchCharacters.Remove(character);
                    _playerCharacters.Add(character);
                    break;
                case GridOwnerType.Enemy:
                    _enemyCharacters.Add(character);
                    break;
            }
        }
        
        /// <summary>
        /// Resets the grid model to its initial state by updating the grid elements, removing character mappings and destroying the characters.
        /// </summary>
        public void ResetGrid()
        {
            ResetChars(_benchCharacters);
            ResetChars(_playerCharacters);
            ResetChars(_enemyCharacters);

            return;

            // Clears each element's back reference before destroying the character so the elements
            // read as empty. The set is cleared only after the loop, because removing from a
            // HashSet while enumerating it would throw.
            void ResetChars(HashSet<GameCharacter> characters)
            {
                foreach (GameCharacter character in characters)
                {
                    character.CurrentGridPosition.Character = null;
                    Destroy(character.gameObject);
                }

                characters.Clear();
            }
        }
        
        /// <summary>
        /// Only records the element for HidePreview; nothing is repainted here.
        /// </summary>
        public void SetSelectedElement(GridElement element)
        {
            _selectedElement = element;
        }
        
        /// <summary>
        /// Sets the material of a specific element based on its selection state, or restores the previous state if the element is also in the preview. 
        /// </summary>
        /// <param name="element">The grid element on which the material will be applied.</param>
        /// <param name="selectionType">The selection type used to retrieve the material.</param>
        /// <param name="restorePreview">Flags to indicate if the material should be applied anyway if the element has a preview state.</param>
        public void SetMaterial(GridElement element, GridSelectionType selectionType, bool restorePreview = true)
        {
            // With restorePreview true the preview wins: an element in both lists gets the
            // combined material and returns early, one only in the attack list gets AttackArea,
            // one only in the link list gets LinkEffect, and only an element in neither takes the
            // requested type. For example, un-hovering an attack-preview element with Unselected
            // keeps its AttackArea colour. Passing false applies the requested type regardless.
            if (restorePreview)
            {
                if (_elementsWithAttackPatternPreview.Contains(element))
                {
                    selectionType = GridSelectionType.AttackArea;

                    if (_elementsWithLinkEffectPreview.Contains(element))
                    {
                        element.SetMaterial(_attackAndLinkEffectMaterial);
                        return;
                    }
                }
                else if (_elementsWithLinkEffectPreview.Contains(element))
                {
                    selectionType = GridSelectionType.LinkEffect;
                }
            }
            
            element.SetMaterial(GetMaterialForSelectionType(selectionType));
        }

        /// <param name="selectionType">The selection type used to retrieve the material.</param>
        /// <returns>Returns the material for the passed selection type parameter.</returns>
        private Material GetMaterialForSelectionType(GridSelectionType selectionType)
        {
            return selectionType switch
            {
                GridSelectionType.Hover => _highlightedMaterial,
                GridSelectionType.Selected => _selectedMaterial,
                GridSelectionType.AttackArea => _attackAreaMaterial,
                GridSelectionType.LinkEffect => _linkEffectMaterial,
                _ => _defaultMaterial
            };
        }
        
        /// <summary>
        /// Activates the preview of the character selected.
        /// </summary>
        /// <param name="character">Character to visualize attack pattern and link effect. Can be null.</param>
        /// <param name="previewLocation">The character preview location, defaults to the character placement position.</param>
        public void ActivatePreview(GameCharacter character, GridElement previewLocation)
        {
            // Any earlier preview is cleared first, so at most one preview is shown, and a null
            // character just removes it.
            if(_elementsWithAttackPatternPreview.Count > 0 || _elementsWithLinkEffectPreview.Count > 0)
                HidePreview();

            if (character == null)
                return;
            
            // Painted with restorePreview false so the attack colour overrides whatever the
            // element showed, including Selected.
            List<GridElement> elementsInAttackPattern = GetGridElementsForAttackPattern(character.AttackPatternType, previewLocation, character.IsPlayerCharacter);
            foreach (GridElement element in elementsInAttackPattern)
            {
                SetMaterial(element, GridSelectionType.AttackArea, false);
            }
            // Added after painting, so the list holds exactly the elements HidePreview must reset.
            _elementsWithAttackPatternPreview.AddRange(elementsInAttackPattern);
            
            // The link effect appears only for a player character previewed on the Player grid and
            // marks the enemy element at the same coordinates. It is added to the list before
            // SetMaterial runs with restore on, so an element that is also in the attack pattern
            // gets the combined material.
            if (character.IsPlayerCharacter && previewLocation.GamePosition.GridOwner == GridOwnerType.Player)
            {
                GridElement preview = GetGridElementFromGamePosition(new GamePosition
                { Coordinates = previewLocation.GamePosition.Coordinates, GridOwner = GridOwnerType.Enemy });
                _elementsWithLinkEffectPreview.Add(preview);
                SetMaterial(preview, GridSelectionType.LinkEffect);
            }
        }

        /// <summary>
        /// Hides the preview of the character selected.
        /// </summary>
        public void HidePreview()
        {
            // Repaints with restorePreview false because the lists still hold these elements until
            // the Clear calls below; an element in both lists is repainted twice with the same
            // result.
            foreach (GridElement element in _elementsWithAttackPatternPreview)
            {
                if (element == _selectedElement)
                    SetMaterial(element, GridSelectionType.Selected, false);
                else
                    SetMaterial(element, GridSelectionType.Unselected, false);
            }

            foreach (GridElement element in _elementsWithLinkEffectPreview)
            {
                if (element == _selectedElement)
                    SetMaterial(element, GridSelectionType.Selected, false);
                else
                    SetMaterial(element, GridSelectionType.Unselected, false);
            }

            _elementsWithAttackPatternPreview.Clear();
            _elementsWithLinkEffectPreview.Clear();
        }
        
        /// <summary>
        /// Gets the grid elements that are affected by the passed attack pattern from the character location.
        /// </summary>
        /// <param name="attackPattern">Attack pattern to check against the character location.</param>
        /// <param name="characterLocation">Grid element where the character is placed on the grid.</param>
        /// <param name="isPlayerCharacter">Flag that indicates if the character is placed on the player grid.</param>
        /// <returns>A list of grid elements that are within the range of the attack pattern.</returns>
        public List<GridElement> GetGridElementsForAttackPattern(AttackPatternType attackPattern, GridElement characterLocation, bool isPlayerCharacter)
        {
            // Grid elements in attack range
            List<GridElement> elements = new();

            // Gets the critical positions (either 0,0 or 0,1) in range.
            List<GamePosition> gamePositions = GetPositionsInAttackRange(attackPattern, characterLocation.GamePosition, isPlayerCharacter);
            
            // Gets the grid elements from the critical positions
            foreach (GamePosition gamePosition in gamePositions)
            {
                // GetPositionsInAttackRange yields only positions that passed the range check, so
                // the index lookup stays inside the arrays.
                elements.Add(GetGridElementFromGamePosition(gamePosition));
            }
            
            return elements;
        }
        
        /// <summary>
        /// Gets the critical positions in Row 0 and Row 1 that are in attack range of the character.
        /// </summary>
        /// <param name="attackPattern">Attack pattern to check against the character location.</param>
        /// <param name="characterPosition">Grid owner with related coordinates of the character.</param>
        /// <param name="isPlayerCharacter">Flag that indicates if the character is placed on the player grid.</param>
        /// <returns>A list of game positions in attack range at critical row positions.</returns>
        private List<GamePosition> GetPositionsInAttackRange(AttackPatternType attackPattern, GamePosition characterPosition, bool isPlayerCharacter)
        {
            List<GamePosition> positions = new();

            GamePosition? candidate;

            // Each pattern is a chain of single steps through GetNextRowGamePosition, and a null
            // step ends that chain. Melee takes one step. MeleeAOE takes one step each from the
            // character and from its left and right neighbours; a neighbour off the grid yields
            // null at the first range check. Midrange takes the first and second steps. Longrange
            // skips the first step and takes the second and third, so the element directly in
            // front is never in its pattern.
            switch (attackPattern)
            {
                case AttackPatternType.Melee:
                    candidate = GetNextRowGamePosition(characterPosition, isPlayerCharacter);
                    
                    if (candidate != null)
                        positions.Add((GamePosition)candidate);
                    break;
                case AttackPatternType.MeleeAOE:
                    candidate = GetNextRowGamePosition(characterPosition, isPlayerCharacter);
                    if (candidate != null)
                        positions.Add((GamePosition)candidate);
                    
                    candidate = GetNextRowGamePosition(new GamePosition
                    {
                        GridOwner = characterPosition.GridOwner,
                        Coordinates = characterPosition.Coordinates + GridCoordinatesUtility.Left
                    }, isPlayerCharacter);
                    if (candidate != null)
                        positions.Add((GamePosition)candidate);
                    
                    candidate = GetNextRowGamePosition(new GamePosition
                    {
                        GridOwner = characterPosition.GridOwner, 
                        Coordinates = characterPosition.Coordinates + GridCoordinatesUtility.Right
                    }, isPlayerCharacter);
                    if (candidate != null)
                        positions.Add((GamePosition)candidate);
                    break;
                case AttackPatternType.Midrange:
                    candidate = GetNextRowGamePosition(characterPosition, isPlayerCharacter);

                    if (candidate != null)
                    {
                        positions.Add((GamePosition)candidate);
                        
                        GamePosition? additionalCandidate = GetNextRowGamePosition((GamePosition)candidate, isPlayerCharacter);
                        if (additionalCandidate != null)
                            positions.Add((GamePosition)additionalCandidate);
                    }
                    break;
                case AttackPatternType.Longrange:
                    candidate = GetNextRowGamePosition(characterPosition, isPlayerCharacter);

                    if (candidate != null)
                    {
                        GamePosition? additionalCandidate = GetNextRowGamePosition((GamePosition)candidate, isPlayerCharacter);
                        if (additionalCandidate != null)
                        {
                            positions.Add((GamePosition)additionalCandidate);

                            GamePosition? additionalCandidate2 = GetNextRowGamePosition((GamePosition)additionalCandidate, isPlayerCharacter);
                            if (additionalCandidate2 != null)
                                positions.Add((GamePosition)additionalCandidate2);
                        }
                    }
                    break;
            }

            return positions;
        }

        /// <summary>
        /// Gets the game position at the next row (Row 0 or Row 1).
        /// </summary>
        /// <param name="position">Target game position starting point.</param>
        /// <param name="isPlayerCharacter">Flag that indicates if the character is a player character.</param>
        /// <returns>Next row critical game position. Null if out of bounds</returns>
        public GamePosition? GetNextRowGamePosition(GamePosition position, bool isPlayerCharacter)
        {
            // A player character advances from the Player grid toward the Enemy grid; any other
            // character advances from the Enemy grid toward the Player grid.
            if (isPlayerCharacter)
                return GetNextRowGamePosition(position, GridOwnerType.Player, GridOwnerType.Enemy);
            
            return GetNextRowGamePosition(position, GridOwnerType.Enemy, GridOwnerType.Player);
        }
        
        private GamePosition? GetNextRowGamePosition(GamePosition position, GridOwnerType ownerType, GridOwnerType enemyType)
        {
            // Rejects coordinates outside Rows by Columns. Every grid uses these same dimensions,
            // and this check is what turns an off-grid MeleeAOE neighbour into null.
            if (!GridCoordinatesUtility.InRange(position.Coordinates.x, position.Coordinates.y, _gridGenerator.Rows, _gridGenerator.Columns))
                return null;
            
            // On its own grid a position steps Front. At the edge it does not step but jumps to
            // the same coordinates on the opposing grid, so the first element reached there is the
            // one facing it. Any other owner, including Bench, takes the second branch, which
            // steps Back and returns null once that leaves the grid, ending the walk.
            if (position.GridOwner == ownerType)
            {
                Vector2Int candidateGridPosition =
                    position.Coordinates + GridCoordinatesUtility.Front;

                if (GridCoordinatesUtility.InRange(candidateGridPosition.x, candidateGridPosition.y, _gridGenerator.Rows, _gridGenerator.Columns))
                {
                    return new GamePosition
                    {
                        GridOwner = ownerType,
                        Coordinates = candidateGridPosition
                    };
                }
                
                // If is not in range of the grid, figure out the enemy equivalent position.
                return new GamePosition
                {
                    GridOwner = enemyType,
                    Coordinates = position.Coordinates
                };
            }
            else
            {
                Vector2Int candidateGridPosition =
                    position.Coordinates + GridCoordinatesUtility.Back;

                if (GridCoordinatesUtility.InRange(candidateGridPosition.x, candidateGridPosition.y, _gridGenerator.Rows, _gridGenerator.Columns))
                {
                    return new GamePosition
                    {
                        GridOwner = enemyType,
                        Coordinates = candidateGridPosition
                    };
                }

                return null;
            }
        }

        /// <param name="gridOwner">Grid owner to get the first empty spot from.</param>
        /// <returns>The first empty grid element on the grid if any.</returns>
        public GridElement GetFirstEmptyGridElement(GridOwnerType gridOwner)
        {
            // Scans in array order, so the empty element with the lowest flat index wins; null
            // means every element is occupied.
            foreach (GridElement gridElement in _gridGenerator.GetGridForOwner(gridOwner))
            {
                if (gridElement.Character == null)
                    return gridElement;
            }

            return null;
        }
        
        /// <param name="position">Position to get grid element from.</param>
        /// <returns>The grid element at with the specified GridPosition</returns>
        public GridElement GetGridElementFromGamePosition(GamePosition position)
        {
            // Converts coordinates with GetFlatIndex using the shared column count and does no
            // bounds check of its own.
            return _gridGenerator.GetGridForOwner(position.GridOwner)[
                GridCoordinatesUtility.GetFlatIndex(position.Coordinates.x, position.Coordinates.y, _gridGenerator.Columns)];
        }
        
        /// <summary>
        /// Performs the model layer character swap between grid elements.
        /// </summary>
        /// <param name="firstElement">First grid element to swap the character from.</param>
        /// <param name="secondElement">Second grid element to swap the character from.</param>
        public static void SwapCharacters(GridElement firstElement, GridElement secondElement)
        {
            // Read before the first move so the second move still has this character even if the
            // first move changes secondElement.Character. Both elements must hold a character, or
            // a NullReferenceException is thrown.
            GameCharacter secondElementCharacter = secondElement.Character;
            firstElement.Character.MoveToGridPosition(secondElement, true);
            secondElementCharacter.MoveToGridPosition(firstElement, true);
        }
    }
}
