/*
 * Supplies localizable text as static read-only properties, each of whose getters builds a new
 * Translatable that pairs a lookup Key with default DisplayName text. The first group holds
 * cocktail content: for each drink a title, history, instructions, tasting note and numbered
 * ingredient lines, plus standalone ingredient names. The second group holds labels, message
 * headers, status lines, error messages and tooltips for an agent chat screen. Every getter builds
 * its object from literals, so the properties share no state and can be read in any order. Each
 * Key is a literal separate from its property name, so renaming a property leaves the Key it
 * produces unchanged.
 */
using bosxixi.Toolkit14;
using static bosxixi.Toolkit14.SetttingsGroup;

namespace WhisperUI;

public static partial class LocalizationUI
{

    /// <summary>
    /// Each read constructs a new Translatable, so two reads of the same property never return the
    /// same instance. Cocktail keys follow one pattern: the AICocktails_ prefix, the drink name in
    /// lower snake_case, a dot, then the section. Here TomCollins plus History gives
    /// AICocktails_tom_collins.history.
    /// </summary>
    public static ITranslatable AICocktails_TomCollins_History { get { 
            return new Translatable()
            {
                Key = "AICocktails_tom_collins.history",
                DisplayName =  "The Tom Collins is a drink that became very popular in late-19th century America, but it's actually based on an old English punch recipe. The history of the Tom Collins takes us back to some of the earliest gin punches, which featured on menus in some of Mayfair's legendary gentlemen's clubs, like Limmer's Hotel and the Garrick Club. Unlike a Gin Fizz, which shares the same ingredients, a Tom Collins is built straight into a glass and simply stirred before serving. It's served with plenty of cubed ice, whereas a proper Gin Fizz should be served straight up. The absence of ice in the Gin Fizz means there's nothing to get in the way of wolfing the whole thing back in one satisfying gulp. A Collins however demands you take a bit more time."
            };
        } }
    /// <summary>
    /// The four Tom Collins getters differ only in the section after the dot and in their text. A
    /// new section for a drink copies this shape with a new suffix and a new literal.
    /// </summary>
    public static ITranslatable AICocktails_TomCollins_Instructions { get { 
            return new Translatable()
            {
                Key = "AICocktails_tom_collins.instructions",
                DisplayName =  "Add the gin, lemon juice, and sugar syrup to a highball glass filled with plenty of cubed ice. Gently stir with a barspoon while slowly topping up with soda. Add more ice as required. Garnish with a slice of orange."
            };
        } }
    /// <summary>
    /// A PascalCase section name becomes lower snake_case after the dot. TastingNote therefore
    /// becomes tasting_note, not tastingnote.
    /// </summary>
    public static ITranslatable AICocktails_TomCollins_TastingNote { get { 
            return new Translatable()
            {
                Key = "AICocktails_tom_collins.tasting_note",
                DisplayName =  "A refreshing, effervescent cocktail with a perfect balance of citrus tartness, subtle sweetness, and botanical gin notes, finished with gentle carbonation."
            };
        } }
    /// <summary>
    /// Each drink in this group has exactly one .title entry, which carries its heading text as
    /// written, letter case included.
    /// </summary>
    public static ITranslatable AICocktails_TomCollins_Title { get { 
            return new Translatable()
            {
                Key = "AICocktails_tom_collins.title",
                DisplayName =  "TOM COLLINS"
            };
        } }
    /// <summary>
    /// A standalone ingredient has no dot in its Key, only the prefix and the snake_case name, so
    /// TomatoJuice maps to AICocktails_tomato_juice. Properties are ordered by ordinal name
    /// comparison, which is why TomCollins sorts before TomatoJuice; the order has no effect on
    /// behaviour.
    /// </summary>
    public static ITranslatable AICocktails_TomatoJuice { get { 
            return new Translatable()
            {
                Key = "AICocktails_tomato_juice",
                DisplayName =  "Tomato Juice"
            };
        } }
    /// <summary>
    /// Numbered ingredient lines use a numeric section after the dot. For Treacle the numbers run
    /// from 1 to 5 without gaps; for example, Treacle_3 gives AICocktails_treacle.3 with the text
    /// Sugar Syrup.
    /// </summary>
    public static ITranslatable AICocktails_Treacle_1 { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.1",
                DisplayName =  "Aged Pot-Still Rum"
            };
        } }
    /// <summary>
    /// The parenthetical note is part of the DisplayName literal, not a separate field of the
    /// Translatable.
    /// </summary>
    public static ITranslatable AICocktails_Treacle_2 { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.2",
                DisplayName =  "Apple Juice (from concentrate)"
            };
        } }
    public static ITranslatable AICocktails_Treacle_3 { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.3",
                DisplayName =  "Sugar Syrup"
            };
        } }
    /// <summary>
    /// The same text appears again as the sixth Vieux Carré ingredient under a different Key.
    /// Editing one literal leaves the other unchanged.
    /// </summary>
    public static ITranslatable AICocktails_Treacle_4 { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.4",
                DisplayName =  "Angostura Bitters"
            };
        } }
    /// <summary>
    /// The garnish named in the Treacle instructions is also listed here as the last numbered
    /// ingredient.
    /// </summary>
    public static ITranslatable AICocktails_Treacle_5 { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.5",
                DisplayName =  "Lemon Zest"
            };
        } }
    /// <summary>
    /// The whole paragraph is one string literal with no embedded newline characters. The single
    /// quotes around the drink name need no escaping inside a regular C# string.
    /// </summary>
    public static ITranslatable AICocktails_Treacle_History { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.history",
                DisplayName =  "The naming of food and drink is a culinary art form in its own right, and one that is best observed in bar culture. With food, a name is seldom more than descriptive, but in cocktails a name has the opportunity to be truly evocative. Take 'Treacle' for example: you might have never had one before, you can be fairly confident that it won't be a glass of actual treacle, yet the name paints a vivid picture of something that is sweet, viscous, and perhaps a little fruity. And that's exactly what a Treacle is. The drink was invented by late, great British bartending legend Dick Bradsell, who was almost single-handedly responsible for the revival of cocktail culture in London during the late 1980s. Like most of Dick's drinks, Treacle is unpretentious and easy to put together. It's based on an Old Fashioned (Bourbon, sugar, and bitters) but the whiskey is replaced with pot-still rum, and a splash of apple juice is added to pep the whole thing up."
            };
        } }
    /// <summary>
    /// The lemon zest in this text and the fifth ingredient line match only by wording; nothing in
    /// code links an instruction to an ingredient entry.
    /// </summary>
    public static ITranslatable AICocktails_Treacle_Instructions { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.instructions",
                DisplayName =  "Add all the ingredients to a rocks glass with a large scoop of cubed ice. Stir for 1 minute, then garnish with a small twist of lemon zest."
            };
        } }
    public static ITranslatable AICocktails_Treacle_TastingNote { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.tasting_note",
                DisplayName =  "Sweet, viscous, and perhaps a little fruity - the Treacle cocktail lives up to its evocative name with rich rum character complemented by apple juice and aromatic bitters."
            };
        } }
    /// <summary>
    /// The title uses title case and the same .title suffix as the other drinks.
    /// </summary>
    public static ITranslatable AICocktails_Treacle_Title { get { 
            return new Translatable()
            {
                Key = "AICocktails_treacle.title",
                DisplayName =  "Treacle"
            };
        } }
    /// <summary>
    /// Vieux Carré has the longest numbered run in this group, .1 through .7. The text of this line
    /// matches the standalone rye whiskey entry further down, but the Keys differ.
    /// </summary>
    public static ITranslatable AICocktails_VieuxCarre_1 { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.1",
                DisplayName =  "Wild Turkey Straight Rye Whiskey"
            };
        } }
    /// <summary>
    /// The VsopCognac property further down shows the same text under AICocktails_vsop_cognac. The
    /// two entries are independent, and neither Key is derived from the other.
    /// </summary>
    public static ITranslatable AICocktails_VieuxCarre_2 { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.2",
                DisplayName =  "VSOP Cognac"
            };
        } }
    public static ITranslatable AICocktails_VieuxCarre_3 { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.3",
                DisplayName =  "Cinzano Rosso Vermouth"
            };
        } }
    /// <summary>
    /// The periods inside this DisplayName do not touch the Key. In Keys, a dot only separates the
    /// drink from its section.
    /// </summary>
    public static ITranslatable AICocktails_VieuxCarre_4 { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.4",
                DisplayName =  "Benedictine D.O.M Liqueur"
            };
        } }
    /// <summary>
    /// The apostrophe sits inside a regular double-quoted literal, so it needs no escape.
    /// </summary>
    public static ITranslatable AICocktails_VieuxCarre_5 { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.5",
                DisplayName =  "Peychaud's Bitters"
            };
        } }
    public static ITranslatable AICocktails_VieuxCarre_6 { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.6",
                DisplayName =  "Angostura Bitters"
            };
        } }
    /// <summary>
    /// The seventh line is the garnish again, matching the last step of the instructions text.
    /// </summary>
    public static ITranslatable AICocktails_VieuxCarre_7 { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.7",
                DisplayName =  "Lemon Zest"
            };
        } }
    /// <summary>
    /// The property name and Key use plain ASCII (VieuxCarre, vieux_carre) while the text keeps the
    /// accented é. Saving the file in an encoding that cannot represent é would change this text.
    /// </summary>
    public static ITranslatable AICocktails_VieuxCarre_History { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.history",
                DisplayName =  "In the 1930s Walter Bergeron was the head bartender at the Carousel Bar in The Commercial, a fancy hotel in the French Quarter of New Orleans. His cocktail the Vieux Carré featured in the 1937 publication Famous New Orleans Drinks and How to Mix 'em. In structure, the drink sits somewhere between a Manhattan and a Sazerac. There are some provocative pairings of ingredients here though: rye does battle with cognac and two varieties of bitters have a face-off. In many ways it is both a Manhattan and a Sazerac in the same glass, where the absinthe has been replaced with Benedictine liqueur. That last part is a critical element to the success of the Vieux Carré, however, as it brings sweetness and harmonizes the floral, fruity cognac with the spice of the rye. I urge you to try it."
            };
        } }
    public static ITranslatable AICocktails_VieuxCarre_Instructions { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.instructions",
                DisplayName =  "Add all the ingredients to a mixing beaker and stir over cubed ice for 1 minute. Strain into a rocks glass filled with cubed ice. Garnish with a twist of lemon zest."
            };
        } }
    /// <summary>
    /// A tasting note is a short summary kept as its own literal; it is not derived from the
    /// history or the ingredient lines.
    /// </summary>
    public static ITranslatable AICocktails_VieuxCarre_TastingNote { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.tasting_note",
                DisplayName =  "A harmonious blend of rye whiskey and cognac, balanced with sweet vermouth and Benedictine, accented by dual bitters. Complex, spirit-forward, with notes of spice, dried fruit, and herbal sweetness."
            };
        } }
    /// <summary>
    /// The accented title is stored exactly as shown, and only the DisplayName carries the accent.
    /// </summary>
    public static ITranslatable AICocktails_VieuxCarre_Title { get { 
            return new Translatable()
            {
                Key = "AICocktails_vieux_carre.title",
                DisplayName =  "Vieux Carré"
            };
        } }
    /// <summary>
    /// An acronym in the property name is lowercased as a single word, so VsopCognac maps to
    /// vsop_cognac, not v_s_o_p_cognac.
    /// </summary>
    public static ITranslatable AICocktails_VsopCognac { get { 
            return new Translatable()
            {
                Key = "AICocktails_vsop_cognac",
                DisplayName =  "VSOP Cognac"
            };
        } }
    /// <summary>
    /// This gives the shortest standalone Key in the group, AICocktails_water.
    /// </summary>
    public static ITranslatable AICocktails_Water { get { 
            return new Translatable()
            {
                Key = "AICocktails_water",
                DisplayName =  "Water"
            };
        } }
    /// <summary>
    /// Whisky Sour lines run from .1 to .6. The first four are liquids and the last two are
    /// garnishes, matching the order in the instructions text.
    /// </summary>
    public static ITranslatable AICocktails_WhiskySour_1 { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.1",
                DisplayName =  "Scotch Whisky"
            };
        } }
    public static ITranslatable AICocktails_WhiskySour_2 { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.2",
                DisplayName =  "Fresh Lemon Juice"
            };
        } }
    public static ITranslatable AICocktails_WhiskySour_3 { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.3",
                DisplayName =  "Sugar Syrup"
            };
        } }
    /// <summary>
    /// The word Optional is only display text; no field of the returned Translatable marks an
    /// ingredient as optional.
    /// </summary>
    public static ITranslatable AICocktails_WhiskySour_4 { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.4",
                DisplayName =  "Egg White (Optional)"
            };
        } }
    public static ITranslatable AICocktails_WhiskySour_5 { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.5",
                DisplayName =  "Maraschino Cocktail Cherry"
            };
        } }
    public static ITranslatable AICocktails_WhiskySour_6 { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.6",
                DisplayName =  "Lemon Slice"
            };
        } }
    /// <summary>
    /// Like the other history entries, this is a single literal assigned directly, with no
    /// placeholders to fill.
    /// </summary>
    public static ITranslatable AICocktails_WhiskySour_History { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.history",
                DisplayName =  "Scotch and lemon juice have as strong an affinity as any two ingredients I can think of, and there's something curiously medicinal about the pairing. I also love the way the malt and peaty (if applicable) notes shine through, softened by sweet and sour balance, but still more than apparent. In fact, I've found that a whisky sour is an excellent tool for initiating non-scotch drinkers into the balmy folds of malt whisky appreciation."
            };
        } }
    /// <summary>
    /// The instructions text names the cherry and lemon slice, which also appear as ingredient
    /// lines .5 and .6.
    /// </summary>
    public static ITranslatable AICocktails_WhiskySour_Instructions { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.instructions",
                DisplayName =  "Shake all the ingredients together in a cocktail shaker with cubed ice. Strain into a mixing beaker and blitz briefly with a stick blender or aerolatte. Pour into a rocks glass and garnish with a cocktail cherry and a slice of lemon."
            };
        } }
    /// <summary>
    /// The egg white mentioned here corresponds to ingredient line .4 by wording only.
    /// </summary>
    public static ITranslatable AICocktails_WhiskySour_TastingNote { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.tasting_note",
                DisplayName =  "A balanced harmony of malt and peaty scotch notes softened by sweet and sour flavors, with a smooth, frothy texture from the egg white."
            };
        } }
    public static ITranslatable AICocktails_WhiskySour_Title { get { 
            return new Translatable()
            {
                Key = "AICocktails_whisky_sour.title",
                DisplayName =  "Whisky Sour"
            };
        } }
    /// <summary>
    /// White Lady lines run from .1 to .4; its instructions call for no garnish, so no garnish line
    /// follows.
    /// </summary>
    public static ITranslatable AICocktails_WhiteLady_1 { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_lady.1",
                DisplayName =  "Gin"
            };
        } }
    public static ITranslatable AICocktails_WhiteLady_2 { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_lady.2",
                DisplayName =  "Cointreau"
            };
        } }
    public static ITranslatable AICocktails_WhiteLady_3 { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_lady.3",
                DisplayName =  "Fresh Lemon Juice"
            };
        } }
    public static ITranslatable AICocktails_WhiteLady_4 { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_lady.4",
                DisplayName =  "Egg White"
            };
        } }
    /// <summary>
    /// The text holds non-ASCII characters such as an em dash and an accented è, so the file
    /// encoding must preserve them for the literal to stay intact.
    /// </summary>
    public static ITranslatable AICocktails_WhiteLady_History { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_lady.history",
                DisplayName =  "The first documented recipe for the White Lady was published in Harry Craddock's The Savoy Cocktail Book (1930), and it's for that reason that the drink has an enduring association with the American Bar at the Savoy. But it was infact invented by one other famous Harry of the mixologists' stable—Harry MacElhone. The son of a jute-mill owner from Dundee, Scotland, MacElhone began bartending at the age of 21, in 1911, at No. 5 Rue Daunou in Paris. Twelve years later, having worked through bars in New York and London, he would buy that bar and rename it Harry's New York Bar, which is today better known as simply Harry's Bar. It was while working at Ciro's Club in London that Harry first created a drink called White Lady. Originally comprising two parts Cointreau to one part crème de menthe and one part lemon juice, the drink tasted like a bad throat lozenge. By the time he opened Harry's Bar in Paris, he had seen sense, removing the crème de menthe, knocking back the Cointreau and adding a healthy slug of gin. He also added egg white, which besides giving the drink a foamy head, also produced a befitting white opacity."
            };
        } }
    /// <summary>
    /// This text ends by saying no garnish is used, which matches the absence of a garnish
    /// ingredient line.
    /// </summary>
    public static ITranslatable AICocktails_WhiteLady_Instructions { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_lady.instructions",
                DisplayName =  "Shake all of the ingredients in a cocktail shaker with cubed ice and double-strain into a chilled coupe. No garnish necessary."
            };
        } }
    public static ITranslatable AICocktails_WhiteLady_TastingNote { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_lady.tasting_note",
                DisplayName =  "A silky, citrus-forward cocktail with a smooth gin backbone, balanced sweetness from Cointreau, and a luxuriously frothy texture from the egg white."
            };
        } }
    public static ITranslatable AICocktails_WhiteLady_Title { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_lady.title",
                DisplayName =  "White Lady"
            };
        } }
    /// <summary>
    /// White Russian has the shortest numbered run here, .1 to .3.
    /// </summary>
    public static ITranslatable AICocktails_WhiteRussian_1 { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_russian.1",
                DisplayName =  "Belvedere Vodka"
            };
        } }
    /// <summary>
    /// The parenthetical suggestion is part of the DisplayName text, not separate metadata.
    /// </summary>
    public static ITranslatable AICocktails_WhiteRussian_2 { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_russian.2",
                DisplayName =  "Coffee Liqueur (Try Conker)"
            };
        } }
    /// <summary>
    /// The slash is literal text that joins two names for the same ingredient in one line.
    /// </summary>
    public static ITranslatable AICocktails_WhiteRussian_3 { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_russian.3",
                DisplayName =  "Double/Heavy Cream"
            };
        } }
    /// <summary>
    /// A long single literal; its closing sentences reappear word for word as the tasting note but
    /// are stored separately.
    /// </summary>
    public static ITranslatable AICocktails_WhiteRussian_History { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_russian.history",
                DisplayName =  "The White Russian is not a cocktail for everyone. It's a drink that underwent periods of huge popularity in the 1970s and again in the late 90s, thanks largely to the The Dude in The Big Lebowski, who spends most of the movie mixing White Russians or drinking them. At the time of writing, however, the drink has once more fallen out of favor. Sickly coffee liqueur, anonymous vodka, and gloopy cream are not appealing ingredients to a generation of drinkers that question provenance, sustainability, and calorific content. Truth is, a White Russian is the drink uncool people order thinking that it makes them look cool. So like a shell suit or a lava lamp, perhaps it's time to unceremoniously load it into the back of a people carrier and send if off to the place where cocktails go to die. But before we condemn the White Russian, do you want to know something interesting I've come to realise about it? Well, here it is: it tastes great! Sweet coffee, unctuous cream, and a nice boozy kick. What's not to like?!"
            };
        } }
    public static ITranslatable AICocktails_WhiteRussian_Instructions { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_russian.instructions",
                DisplayName =  "You can shake or stir this one, but I prefer to build it into the glass to avoid the foamy top. Add all of the ingredients to a rocks glass and stir for 1 minute with plenty of cubed ice."
            };
        } }
    /// <summary>
    /// This literal repeats part of the history text. The two are separate strings, so editing one
    /// does not update the other.
    /// </summary>
    public static ITranslatable AICocktails_WhiteRussian_TastingNote { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_russian.tasting_note",
                DisplayName =  "Sweet coffee, unctuous cream, and a nice boozy kick."
            };
        } }
    public static ITranslatable AICocktails_WhiteRussian_Title { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_russian.title",
                DisplayName =  "White Russian"
            };
        } }
    /// <summary>
    /// WhiteSugar and WhiteSugarCube produce distinct Keys that differ only by the _cube suffix;
    /// neither entry is built from the other.
    /// </summary>
    public static ITranslatable AICocktails_WhiteSugar { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_sugar",
                DisplayName =  "White Sugar"
            };
        } }
    public static ITranslatable AICocktails_WhiteSugarCube { get { 
            return new Translatable()
            {
                Key = "AICocktails_white_sugar_cube",
                DisplayName =  "White Sugar Cube"
            };
        } }
    /// <summary>
    /// The text duplicates the first Vieux Carré ingredient line but sits under a standalone Key
    /// with no dot section.
    /// </summary>
    public static ITranslatable AICocktails_WildTurkeyStraightRyeWhiskey { get { 
            return new Translatable()
            {
                Key = "AICocktails_wild_turkey_straight_rye_whiskey",
                DisplayName =  "Wild Turkey Straight Rye Whiskey"
            };
        } }
    /// <summary>
    /// A worked example of the mapping: WoodfordReserveBourbonWhiskey becomes
    /// AICocktails_woodford_reserve_bourbon_whiskey, with each PascalCase word split by an
    /// underscore.
    /// </summary>
    public static ITranslatable AICocktails_WoodfordReserveBourbonWhiskey { get { 
            return new Translatable()
            {
                Key = "AICocktails_woodford_reserve_bourbon_whiskey",
                DisplayName =  "Woodford Reserve Bourbon Whiskey"
            };
        } }
    /// <summary>
    /// This is the last cocktail entry; it follows the same standalone Key pattern with no dot
    /// section.
    /// </summary>
    public static ITranslatable AICocktails_WorcestershireSauce { get { 
            return new Translatable()
            {
                Key = "AICocktails_worcestershire_sauce",
                DisplayName =  "Worcestershire Sauce"
            };
        } }

    /// <summary>
    /// The remaining getters are written on one line but behave the same way, building a new
    /// Translatable on every read. In this group each Key equals its property name exactly, with no
    /// snake_case conversion and no dot section.
    /// </summary>
    public static ITranslatable ScorpioxCode_InputPlaceholder { get { return new Translatable() { Key = "ScorpioxCode_InputPlaceholder", DisplayName = "Describe what you want to build or fix..." }; } }
    /// <summary>
    /// Message-header entries share the Header infix: HeaderYou through HeaderInfo here, then
    /// HeaderError, HeaderEvent and HeaderThinking further down, ten in total.
    /// </summary>
    public static ITranslatable ScorpioxCode_HeaderYou { get { return new Translatable() { Key = "ScorpioxCode_HeaderYou", DisplayName = "You" }; } }
    public static ITranslatable ScorpioxCode_HeaderAssistant { get { return new Translatable() { Key = "ScorpioxCode_HeaderAssistant", DisplayName = "Assistant" }; } }
    public static ITranslatable ScorpioxCode_HeaderCallback { get { return new Translatable() { Key = "ScorpioxCode_HeaderCallback", DisplayName = "Callback" }; } }
    public static ITranslatable ScorpioxCode_HeaderSystem { get { return new Translatable() { Key = "ScorpioxCode_HeaderSystem", DisplayName = "System" }; } }
    /// <summary>
    /// The Key keeps the joined PascalCase form while the DisplayName has a space, so the two
    /// cannot be derived from each other by simple string operations.
    /// </summary>
    public static ITranslatable ScorpioxCode_HeaderToolCall { get { return new Translatable() { Key = "ScorpioxCode_HeaderToolCall", DisplayName = "Tool Call" }; } }
    public static ITranslatable ScorpioxCode_HeaderToolResult { get { return new Translatable() { Key = "ScorpioxCode_HeaderToolResult", DisplayName = "Tool Result" }; } }
    public static ITranslatable ScorpioxCode_HeaderInfo { get { return new Translatable() { Key = "ScorpioxCode_HeaderInfo", DisplayName = "Info" }; } }
    /// <summary>
    /// This is a separate entry from HeaderThinking, with a different Key and text: Thinking...
    /// here, plain Thinking there.
    /// </summary>
    public static ITranslatable ScorpioxCode_Thinking { get { return new Translatable() { Key = "ScorpioxCode_Thinking", DisplayName = "Thinking..." }; } }
    /// <summary>
    /// Starting, Ready and Stopped are fixed status words with no placeholders.
    /// </summary>
    public static ITranslatable ScorpioxCode_Starting { get { return new Translatable() { Key = "ScorpioxCode_Starting", DisplayName = "Starting..." }; } }
    public static ITranslatable ScorpioxCode_Ready { get { return new Translatable() { Key = "ScorpioxCode_Ready", DisplayName = "Ready" }; } }
    public static ITranslatable ScorpioxCode_Stopped { get { return new Translatable() { Key = "ScorpioxCode_Stopped", DisplayName = "Stopped" }; } }
    /// <summary>
    /// LoadFailed and InitFailed are fixed short texts. The FailedToLoad, InitFailedCode and
    /// InitFailedEx entries further down carry format placeholders instead.
    /// </summary>
    public static ITranslatable ScorpioxCode_LoadFailed { get { return new Translatable() { Key = "ScorpioxCode_LoadFailed", DisplayName = "Load failed" }; } }
    public static ITranslatable ScorpioxCode_InitFailed { get { return new Translatable() { Key = "ScorpioxCode_InitFailed", DisplayName = "Init failed" }; } }
    public static ITranslatable ScorpioxCode_LoadingEngine { get { return new Translatable() { Key = "ScorpioxCode_LoadingEngine", DisplayName = "Loading agent engine..." }; } }
    public static ITranslatable ScorpioxCode_ChatCleared { get { return new Translatable() { Key = "ScorpioxCode_ChatCleared", DisplayName = "Chat cleared" }; } }
    /// <summary>
    /// The ellipsis here is three ASCII periods, as in the other texts of this group.
    /// </summary>
    public static ITranslatable ScorpioxCode_NotInitialized { get { return new Translatable() { Key = "ScorpioxCode_NotInitialized", DisplayName = "Agent not initialized. Please wait..." }; } }
    public static ITranslatable ScorpioxCode_HeaderError { get { return new Translatable() { Key = "ScorpioxCode_HeaderError", DisplayName = "Error" }; } }
    /// <summary>
    /// The text begins with a non-ASCII symbol character, which the file encoding must preserve.
    /// </summary>
    public static ITranslatable ScorpioxCode_Interrupted { get { return new Translatable() { Key = "ScorpioxCode_Interrupted", DisplayName = "⚡ Interrupted" }; } }
    /// <summary>
    /// The 50ms figure is literal text. It is not computed from any value in this code, so it stays
    /// the same if an interval changes elsewhere.
    /// </summary>
    public static ITranslatable ScorpioxCode_PollingMode { get { return new Translatable() { Key = "ScorpioxCode_PollingMode", DisplayName = "Mode: polling (50ms interval)" }; } }
    public static ITranslatable ScorpioxCode_HeaderEvent { get { return new Translatable() { Key = "ScorpioxCode_HeaderEvent", DisplayName = "Event" }; } }
    public static ITranslatable ScorpioxCode_HeaderThinking { get { return new Translatable() { Key = "ScorpioxCode_HeaderThinking", DisplayName = "Thinking" }; } }
    /// <summary>
    /// The text holds one composite-format slot. Passed to string.Format with the argument timeout,
    /// it yields Send failed: timeout.
    /// </summary>
    public static ITranslatable ScorpioxCode_SendFailed { get { return new Translatable() { Key = "ScorpioxCode_SendFailed", DisplayName = "Send failed: {0}" }; } }
    /// <summary>
    /// The text holds two slots, filled in argument order. With model.bin then not found,
    /// string.Format yields Failed to load model.bin: not found; swapping the arguments swaps the
    /// positions.
    /// </summary>
    public static ITranslatable ScorpioxCode_FailedToLoad { get { return new Translatable() { Key = "ScorpioxCode_FailedToLoad", DisplayName = "Failed to load {0}: {1}" }; } }
    /// <summary>
    /// Formatting with the integer 3 yields Init failed with code 3; the number is rendered using
    /// the current culture's formatting.
    /// </summary>
    public static ITranslatable ScorpioxCode_InitFailedCode { get { return new Translatable() { Key = "ScorpioxCode_InitFailedCode", DisplayName = "Init failed with code {0}" }; } }
    /// <summary>
    /// Same shape as SendFailed, a single {0} slot after a colon and space.
    /// </summary>
    public static ITranslatable ScorpioxCode_InitFailedEx { get { return new Translatable() { Key = "ScorpioxCode_InitFailedEx", DisplayName = "Init failed: {0}" }; } }
    public static ITranslatable ScorpioxCode_TooltipCopy { get { return new Translatable() { Key = "ScorpioxCode_TooltipCopy", DisplayName = "Copy" }; } }
    /// <summary>
    /// The key name in parentheses is plain text; it does not bind or reflect any keyboard
    /// handling.
    /// </summary>
    public static ITranslatable ScorpioxCode_TooltipStop { get { return new Translatable() { Key = "ScorpioxCode_TooltipStop", DisplayName = "Stop (ESC)" }; } }
    public static ITranslatable ScorpioxCode_TooltipAttachImage { get { return new Translatable() { Key = "ScorpioxCode_TooltipAttachImage", DisplayName = "Attach image" }; } }
    /// <summary>
    /// As with the Stop tooltip, the Enter shortcut shown is fixed wording only.
    /// </summary>
    public static ITranslatable ScorpioxCode_TooltipSend { get { return new Translatable() { Key = "ScorpioxCode_TooltipSend", DisplayName = "Send message (Enter)" }; } }
    public static ITranslatable ScorpioxCode_TooltipSwitchModel { get { return new Translatable() { Key = "ScorpioxCode_TooltipSwitchModel", DisplayName = "Switch model" }; } }
    /// <summary>
    /// The Key keeps the Cwd abbreviation while the display text spells it out.
    /// </summary>
    public static ITranslatable ScorpioxCode_TooltipChangeCwd { get { return new Translatable() { Key = "ScorpioxCode_TooltipChangeCwd", DisplayName = "Change working directory" }; } }
    public static ITranslatable ScorpioxCode_TooltipSettings { get { return new Translatable() { Key = "ScorpioxCode_TooltipSettings", DisplayName = "Settings" }; } }
    public static ITranslatable ScorpioxCode_TooltipClose { get { return new Translatable() { Key = "ScorpioxCode_TooltipClose", DisplayName = "Close" }; } }
    /// <summary>
    /// This is the counterpart of TooltipAttachImage, under its own Key and text.
    /// </summary>
    public static ITranslatable ScorpioxCode_TooltipRemoveImage { get { return new Translatable() { Key = "ScorpioxCode_TooltipRemoveImage", DisplayName = "Remove image" }; } }
    /// <summary>
    /// The run of four spaces between /help and Commands is part of the literal, so trimming or
    /// collapsing whitespace would change the displayed text.
    /// </summary>
    public static ITranslatable ScorpioxCode_HelpCommands { get { return new Translatable() { Key = "ScorpioxCode_HelpCommands", DisplayName = "/help    Commands" }; } }
}
